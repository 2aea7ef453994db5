using System.Collections.Generic;

namespace Kingdee.DRAVEZA.AccMobWeb.AcctInfoAPI
{
    /// <summary>
    /// 账套信息访问接口
    /// </summary>
    public interface IAcctInfoData
    {
        /// <summary>
        /// 获取账套信息
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        IList<AcctInfoData> GetAcctInfoList(string userName, string password);

        /// <summary>
        /// 获取账套信息(无OPENID)
        ///  根据登录验证信息获取同企业的账套信息
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        IList<AcctInfoData> GetAcctInfoListNoOpenID(string userName, string password, string openID);

        /// <summary>
        /// 检查用户名及密码
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        /// <returns>是否账户正确</returns>
        bool CheckUserAndPassWord(string userName, string password);

        /// <summary>
        /// 根据OPENID获取账套信息
        /// </summary>
        /// <param name="openID"></param>
        /// <returns></returns>
        IList<AcctInfoData> GetAcctInfoListByOpenID(string openID);

        /// <summary>
        /// 更新账套信息（新增改动）
        /// </summary>
        /// <param name="openID"></param>
        /// <param name="sourceAcctInfoDataList"></param>
        /// <returns></returns>
        bool UpdateAcctInfoList(string openID, IList<AcctInfoData> sourceAcctInfoDataList);

        /// <summary>
        /// 删除账套信息
        /// </summary>
        /// <param name="sourceAcctInfoDataList"></param>
        /// <returns></returns>
        bool DeleteAcctInfoList(IList<AcctInfoData> sourceAcctInfoDataList);

    }

}
