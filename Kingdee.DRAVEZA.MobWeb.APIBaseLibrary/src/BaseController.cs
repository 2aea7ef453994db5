using Kingdee.DRAVEZA.MobWeb.Entity.JsonObject;

namespace Kingdee.DRAVEZA.MobWeb.APIBaseLibrary
{
    /// <summary>
    /// Web API 控制器基类：the host sets the request's product id and JSON parts, calls
    /// InitiaConfig, then the requested method.
    /// </summary>
    public abstract class BaseController
    {
        /// <summary>
        /// 产品编号
        /// </summary>
        public string ProductID { get; set; }

        /// <summary>
        /// 认证信息
        /// </summary>
        public AuJSon AuJSon { get; set; }

        /// <summary>
        /// 业务信息
        /// </summary>
        public BizJSon BizJSon { get; set; }

        /// <summary>
        /// 初始化配置信息
        /// </summary>
        /// <param name="appPath">应用地址</param>
        public abstract bool InitiaConfig(string appPath);

        /// <summary>
        /// 获取默认账套库
        /// </summary>
        public abstract string GetDefaultAcctDB();
    }
}
