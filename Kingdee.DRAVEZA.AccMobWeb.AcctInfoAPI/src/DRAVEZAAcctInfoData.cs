/*
 * Exposes the account information service under this name; it adds no members and passes its
 * product ID straight to BaseAcctInfoData.
 */
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Data.SqlClient;

namespace Kingdee.DRAVEZA.AccMobWeb.AcctInfoAPI
{
    /// <summary>
    /// 账套信息服务（外部调用时请使用 DRAVEZAAcctInfoData ）
    /// </summary>
    public class DRAVEZAAcctInfoData : BaseAcctInfoData, IAcctInfoData
    {

        public DRAVEZAAcctInfoData(string productID)
            : base(productID)
        {
        }       
    }
}
