/*
 * Handles account set requests for a mobile web API. Each public action picks a data access object
 * by product ID and calls one method on it. Credentials come from BizJSon, and the OpenID comes
 * from AuJSon. The outcome is wrapped in a ResponseJSon whose Result is "200" on success or "201"
 * on failure, with ErrMsg filled in on failure. Update and delete first read BizJSon.Data as a
 * JSON list of AcctInfoData through Newtonsoft.Json. InitiaConfig and GetDefaultAcctDB override
 * base members with fixed results.
 */
using System;
using System.Collections.Generic;
using Kingdee.DRAVEZA.MobWeb.APIBaseLibrary;
using Kingdee.DRAVEZA.MobWeb.Entity;
using Kingdee.DRAVEZA.MobWeb.Entity.JsonObject;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System.Data.OleDb;
using Newtonsoft.Json;
namespace Kingdee.DRAVEZA.AccMobWeb.AcctInfoAPI
{
    /// <summary>
    /// 账套信息
    /// </summary>
    public class AcctInfoController : BaseController
    {
        /// <summary>
        /// 根据用户名及登陆密码获取可登陆账套信息
        /// </summary>
        /// <returns>返回账套信息列表</returns>
        public ResponseJSon GetAcctInfoList()
        {
            // Created before the try block so that the catch block can still fill in and return
            // the same object.
            ResponseJSon oResJson = new ResponseJSon();
            try
            {
                // Is null when ProductID matches no case; the call on the next line then throws,
                // and the catch turns that into a "201" response.
                IAcctInfoData acctInfoDataObject = GetAcctInfoDataObject();
                IList<AcctInfoData> acctInfoDataList = acctInfoDataObject.GetAcctInfoList(this.BizJSon.UserName, this.BizJSon.PassWord);

                // The whole list is returned at once, so the page count is fixed at "1".
                oResJson.TotalPage = "1";
                oResJson.Data = acctInfoDataList;
                oResJson.Result = "200";
            }
            catch (Exception ex)
            {
                // The exception text is appended after a fixed prefix, so the client sees the
                // underlying message.
                oResJson.Result = "201";
                oResJson.ErrMsg = "获取失败：" + ex.Message;
            }
            return oResJson;
        }

        /// <summary>
        /// 根据用户名及登陆密码获取可登陆账套信息列表(无OPENID)
        /// 根据登陆成功后所获的的账套库信息获取同企业组织下的账套库信息
        /// </summary>
        /// <returns></returns>
        public ResponseJSon GetAcctInfoListNoOpenID()
        {
            ResponseJSon oResJson = new ResponseJSon();
            try
            {
                IAcctInfoData acctInfoDataObject = GetAcctInfoDataObject();
                IList<AcctInfoData> acctInfoDataList = acctInfoDataObject.GetAcctInfoListNoOpenID(this.BizJSon.UserName, this.BizJSon.PassWord, this.AuJSon.OpenID);
                // A null list is read as a bad user name or password; an empty list is not null
                // and so yields "200" with no items.
                if (acctInfoDataList == null)
                {
                    oResJson.Result = "201";
                    oResJson.ErrMsg = "失败：用户名或者密码错误！";
                    // Returns early from inside the try, skipping the success fields set in the
                    // else branch.
                    return oResJson;
                }
                else
                {
                    oResJson.TotalPage = "1";
                    oResJson.Data = acctInfoDataList;
                    oResJson.Result = "200";
                }


            }
            catch (Exception ex)
            {
                oResJson.Result = "201";
                oResJson.ErrMsg = "获取失败：" + ex.Message;
            }
            return oResJson;
        }

        /// <summary>
        /// 根据OPENID获取账套信息
        /// </summary>
        /// <returns></returns>
        public ResponseJSon GetAcctInfoListByOpenID()
        {
            ResponseJSon oResJson = new ResponseJSon();
            try
            {
                IAcctInfoData acctInfoDataObject = GetAcctInfoDataObject();
                // Looks up account sets by OpenID alone, with no user name or password from
                // BizJSon.
                IList<AcctInfoData> acctInfoDataList = acctInfoDataObject.GetAcctInfoListByOpenID(this.AuJSon.OpenID);
                oResJson.Data = acctInfoDataList;
                oResJson.TotalPage = "1";
                oResJson.Result = "200";
            }
            catch (Exception ex)
            {
                oResJson.Result = "201";
                oResJson.ErrMsg = "获取失败：" + ex.Message;
            }
            return oResJson;
        }

        /// <summary>
        /// 更新账套信息（新增修改）
        /// </summary>
        /// <returns></returns>
        public ResponseJSon UpdateAcctInfoList()
        {
            ResponseJSon oResJson = new ResponseJSon();
            try
            {
                IAcctInfoData acctInfoDataObject = GetAcctInfoDataObject();

                // BizJSon.Data must hold a JSON array of AcctInfoData; malformed JSON, or a null
                // Data, throws here and ends in the catch with "处理失败：".
                IList<AcctInfoData> sourceAcctInfoDataList = JsonConvert.DeserializeObject<IList<AcctInfoData>>(this.BizJSon.Data.ToString());
                // A false result gives "201" with a fixed message and no detail, unlike the
                // exception path.
                bool bOk = acctInfoDataObject.UpdateAcctInfoList(this.AuJSon.OpenID, sourceAcctInfoDataList);
                if (bOk)
                {
                    // On success an empty string is sent as Data, not a list.
                    oResJson.Data = "";
                    oResJson.Result = "200";
                }
                else
                {
                    oResJson.ErrMsg = "处理失败！";
                    oResJson.Result = "201";
                }
            }
            catch (Exception ex)
            {
                oResJson.Result = "201";
                oResJson.ErrMsg = "处理失败：" + ex.Message;
            }
            return oResJson;
        }

        /// <summary>
        /// 删除账套信息
        /// </summary>
        /// <returns></returns>
        public ResponseJSon DeleteAcctInfoList()
        {
            ResponseJSon oResJson = new ResponseJSon();
            try
            {
                IAcctInfoData acctInfoDataObject = GetAcctInfoDataObject();

                IList<AcctInfoData> sourceAcctInfoDataList = JsonConvert.DeserializeObject<IList<AcctInfoData>>(this.BizJSon.Data.ToString());

                // Unlike update, deletion is not tied to the caller's OpenID; only the
                // deserialized list is passed.
                bool bOk = acctInfoDataObject.DeleteAcctInfoList(sourceAcctInfoDataList);
                if (bOk)
                {
                    oResJson.Data = "";
                    oResJson.Result = "200";
                }
                else
                {
                    oResJson.Result = "201";
                    oResJson.ErrMsg = "删除失败！";
                }
            }
            catch (Exception ex)
            {
                oResJson.Result = "201";
                oResJson.ErrMsg = "删除失败：" + ex.Message;
            }
            return oResJson;
        }

        /// <summary>
        /// 根据产品ID生成登陆信息访问对象
        /// </summary>
        /// <returns>返回登陆信息访问对象</returns>
        private IAcctInfoData GetAcctInfoDataObject()
        {
            //根据产品编号进行区分
            IAcctInfoData oRes = null;
            // The four S1S003 codes share one implementation; with no default branch, any other ID
            // leaves oRes null.
            switch (this.ProductID) //产品编号
            {
                case "S1S013S001":  //KIS定制版
                    oRes = new KISOEMAcctInfoData(this.ProductID);
                break;

                case "S1S006S001": //KIS旗舰版
                oRes = new DRAVEZAAcctInfoData(this.ProductID);
                break;

                case "S1S003S001":
                case "S1S003S002":
                case "S1S003S003":
                case "S1S003S004":
                    oRes = new KICAcctInfoData(this.ProductID);
                break;

                case "S1S011S001":  //UE
                    oRes = new KISUEAcctInfoData(this.ProductID);
                break;
            }

            return oRes;
        }

        /// <summary>
        /// 初始化配置信息
        /// </summary>
        /// <param name="appPath">应用地址</param>
        /// <returns></returns>
        public override bool InitiaConfig(string appPath)
        {
            // Always reports success and does not use appPath.
            return true;
        }

        /// <summary>
        /// 获取默认账套库
        /// </summary>
        /// <returns></returns>
        public override string GetDefaultAcctDB()
        {
            // No default account database is given; callers receive an empty string.
            return "";
        }

    }
}
