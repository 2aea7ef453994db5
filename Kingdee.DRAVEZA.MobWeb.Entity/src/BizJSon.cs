namespace Kingdee.DRAVEZA.MobWeb.Entity.JsonObject
{
    /// <summary>
    /// 请求的业务信息
    /// </summary>
    public class BizJSon
    {
        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 密码
        /// </summary>
        public string PassWord { get; set; }

        /// <summary>
        /// 业务数据（其 ToString() 为 JSON 文本）
        /// </summary>
        public object Data { get; set; }
    }
}
