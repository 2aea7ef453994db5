namespace Kingdee.DRAVEZA.MobWeb.Entity.JsonObject
{
    /// <summary>
    /// 返回信息
    /// </summary>
    public class ResponseJSon
    {
        /// <summary>
        /// 结果代码：200 成功，201 失败
        /// </summary>
        public string Result { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrMsg { get; set; }

        /// <summary>
        /// 总页数
        /// </summary>
        public string TotalPage { get; set; }

        /// <summary>
        /// 返回数据
        /// </summary>
        public object Data { get; set; }
    }
}
