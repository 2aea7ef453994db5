namespace Kingdee.DRAVEZA.AccMobWeb.AcctInfoAPI
{
    /// <summary>
    /// 定制版账套信息访问类
    /// </summary>
    public class KISOEMAcctInfoData : BaseAcctInfoData, IAcctInfoData
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="productID"></param>
        public KISOEMAcctInfoData(string productID)
            : base(productID)
        { }
    }
}
