namespace Kingdee.DRAVEZA.MobWeb.Entity.JsonObject
{
    /// <summary>
    /// 请求的认证信息
    /// </summary>
    public class AuJSon
    {
        /// <summary>
        /// 用户的OpenID
        /// </summary>
        public string OpenID { get; set; }
    }
}
