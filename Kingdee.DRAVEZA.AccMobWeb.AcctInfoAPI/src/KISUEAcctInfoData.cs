/*
 * Performs the same ledger and user lookups as the KIC version, but takes the ledger list from
 * UEHelper's cached account table. It connects to each ledger with that ledger's stored connection
 * string rather than a localhost catalog. It also maintains the openID links in the public
 * database's t_op_OpenUser table. GetAcctInfoListByOpenID reads an openID's links and keeps those
 * whose user still exists in its ledger. UpdateAcctInfoList rewrites the links and default flags,
 * then deletes links to ledgers that UEHelper no longer lists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.AccMobWeb.AcctInfoAPI
{
    public class KISUEAcctInfoData : BaseAcctInfoData, IAcctInfoData
    {
        private string m_productId;

        public KISUEAcctInfoData(string productID)
            : base(productID)
        {
            m_productId = productID;
        }

        /// <summary>
        /// Returns one entry per matching t_user row across every ledger in UEHelper's list. Each
        /// entry carries the ledger's number, name, ID, database name and connection string, plus
        /// the matched FUserID and FName. CompanyName, Description, Edition and IndustryType have
        /// no source in the UE account table and are left empty.
        /// </summary>
        public IList<AcctInfoData> GetAcctInfoList(string userName, string password)
        {
            IList<AcctInfoData> acctInfoDataList = new List<AcctInfoData>();

            try
            {
                List<UEAcctItemEntity> listAcctInfor = UEHelper.GetAcctInforList();
                // With no ledgers there is no database to search, so an empty list returns before
                // any connection is opened.
                if (listAcctInfor == null || listAcctInfor.Count == 0)
                {
                    return acctInfoDataList;
                }

                IList<AcctInfoData> acctDataList = new List<AcctInfoData>();
                AcctInfoData acctData;
                foreach (UEAcctItemEntity item in listAcctInfor)
                {
                    acctData = new AcctInfoData();
                    acctData.AcctNumber = item.AcctNumber;
                    acctData.AcctName = item.AcctName;
                    // DBCnnStr holds the stored connection string with the SQLOLEDB provider part
                    // already removed by UEHelper, so it can be given to SqlConnection below.
                    acctData.DBCnnStr = item.AcctConnectString;
                    acctData.AcctID = item.AcctID;
                    acctData.CompanyName = "";
                    acctData.Description = "";
                    acctData.DBName = item.AcctDBName;
                    acctData.Edition = "";
                    acctData.IndustryType = "";

                    acctData.ID = "";
                    acctData.OpenID = "";
                    acctData.UserID = "";
                    acctData.UserName = "";
                    acctData.UserPassword = "";

                    acctDataList.Add(acctData);
                }

                if (acctDataList.Count == 0)
                {
                    return acctInfoDataList;
                }

                // Same matching rule as the KIC version: an empty stored FSID accepts only an
                // empty password.
                object sID = GetSID(password);
                // Computed once and reused for every ledger, as in the KIC version.
                string strWhereUser = " and FName = @FName ";
                string strWhereUserPwd = GetPswFilterSql(password);

                foreach (AcctInfoData item in acctDataList)
                {
                    // Each ledger may live on a different server; its own stored connection string
                    // decides where and how to log in.
                    using (SqlConnection conn = new SqlConnection(item.DBCnnStr))
                    {
                        conn.Open();

                        SqlCommand cmd = new SqlCommand();

                        cmd.CommandText = string.Format("SELECT FUserID,FName FROM t_user WHERE 1=1 {0} {1}", strWhereUser, strWhereUserPwd);
                        cmd.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = "@FName",
                            Direction = ParameterDirection.Input,
                            DbType = DbType.String,
                            Value = userName ?? string.Empty
                        });
                        cmd.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = "@FSID",
                            Direction = ParameterDirection.Input,
                            DbType = DbType.String,
                            Size = 255,
                            Value = sID
                        });

                        cmd.CommandType = CommandType.Text;
                        cmd.Connection = conn;
                        SqlDataReader dataReader = cmd.ExecuteReader();

                        if (dataReader != null)
                        {
                            while (dataReader.Read())
                            {
                                // As in the KIC version, each matching row writes its user fields
                                // into the entry and adds the entry again.
                                item.UserID = dataReader["FUserID"].ToString();
                                item.UserName = dataReader["FName"].ToString();
                                acctInfoDataList.Add(item);
                            }
                        }
                        dataReader.Close();
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return acctInfoDataList;
        }

        /// <summary>
        /// Returns true when any ledger's t_user holds a row for the name and password; with no
        /// ledgers it returns false without touching a database.
        /// </summary>
        public bool CheckUserAndPassWord(string userName, string password)
        {
            bool ret = false;
            try
            {
                List<UEAcctItemEntity> listAcctInfor = UEHelper.GetAcctInforList();
                if (listAcctInfor == null || listAcctInfor.Count == 0)
                {
                    return false;
                }

                object sID = GetSID(password);
                string strWhereUser = " and FName = @FName ";
                string strWhereUserPwd = GetPswFilterSql(password);

                foreach (UEAcctItemEntity item in listAcctInfor)
                {
                    // Connects with AcctConnectString directly, since a yes-or-no check needs no
                    // AcctInfoData objects.
                    using (SqlConnection conn = new SqlConnection(item.AcctConnectString))
                    {
                        conn.Open();

                        SqlCommand cmd = new SqlCommand();

                        cmd.CommandText = string.Format("SELECT FUserID,FName FROM t_user WHERE 1=1 {0} {1} ", strWhereUser, strWhereUserPwd);
                        cmd.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = "@FName",
                            Direction = ParameterDirection.Input,
                            DbType = DbType.String,
                            Value = userName ?? string.Empty
                        });
                        cmd.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = "@FSID",
                            Direction = ParameterDirection.Input,
                            DbType = DbType.String,
                            Size = 255,
                            Value = sID
                        });

                        cmd.CommandType = CommandType.Text;
                        cmd.Connection = conn;
                        SqlDataReader dataReader = cmd.ExecuteReader();

                        if (dataReader != null)
                        {
                            // break ends only the read loop; later ledgers are still queried, and
                            // a failure in any of them is rethrown even after ret became true.
                            while (dataReader.Read())
                            {
                                ret = true;
                                break;
                            }
                        }
                        dataReader.Close();
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }

        /// <summary>
        /// Null means the credentials matched no ledger. Otherwise the list holds matches only in
        /// ledgers that this user name and openID are not yet linked to in t_op_OpenUser.
        /// </summary>
        public IList<AcctInfoData> GetAcctInfoListNoOpenID(string userName, string password, string openID)
        {
            IList<AcctInfoData> acctInfoDataList = new List<AcctInfoData>();

            try
            {
                if (!CheckUserAndPassWord(userName, password))
                {
                    return null;
                }

                // The ledger list is read again after the check; both reads go through UEHelper's
                // cache and so see the same table.
                List<UEAcctItemEntity> listAcctInfor = UEHelper.GetAcctInforList();
                if (listAcctInfor == null || listAcctInfor.Count == 0)
                {
                    return acctInfoDataList;
                }

                IList<AcctInfoData> acctDataList = new List<AcctInfoData>();
                SQLDBHelper sqlDBHelper = new SQLDBHelper(GetPublicDBCnnString());
                // Fetches the AcctIDs already linked to this user name and openID. The filtering
                // happens in memory below, because the ledger rows come from UEHelper rather than
                // from a table this query could join.
                string strSQL = string.Format(@"SELECT FacctID FROM t_op_OpenUser where FUserName = N'{0}' AND FOpenID = N'{1}' ", EscapeSqlLiteral(userName), EscapeSqlLiteral(openID));
                DataTable dt = sqlDBHelper.QueryToDataTable(strSQL);

                // If the query yields no table, no ledger is kept and the method returns an empty
                // list.
                if (dt != null)
                {
                    bool isContain = false;
                    foreach (UEAcctItemEntity item in listAcctInfor)
                    {
                        isContain = false;
                        // Linear search over the linked rows, using an exact, case-sensitive
                        // string comparison of FacctID with AcctID. For example, with ledgers 1, 2
                        // and 3 and one linked row for 2, ledgers 1 and 3 go on to the user check.
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            if (dt.Rows[i]["FacctID"].ToString() == item.AcctID)
                            {
                                isContain = true;
                                break;
                            }
                        }
                        if (!isContain)
                        {
                            AcctInfoData acctData = new AcctInfoData();
                            acctData.AcctNumber = item.AcctNumber;
                            acctData.AcctName = item.AcctName;
                            acctData.DBCnnStr = item.AcctConnectString;
                            acctData.AcctID = item.AcctID;
                            acctData.CompanyName = "";
                            acctData.Description = "";
                            acctData.DBName = item.AcctDBName;
                            acctData.Edition = "";
                            acctData.IndustryType = "";

                            acctData.ID = "";
                            acctData.OpenID = "";
                            acctData.UserID = "";
                            acctData.UserName = "";
                            acctData.UserPassword = "";

                            acctDataList.Add(acctData);
                        }
                    }
                }

                if (acctDataList.Count == 0)
                {
                    return acctInfoDataList;
                }

                object sID = GetSID(password);
                string strWhereUser = " and FName = @FName ";
                string strWhereUserPwd = GetPswFilterSql(password);

                // Same t_user check as GetAcctInfoList, run only against the ledgers that are not
                // yet linked.
                foreach (AcctInfoData item in acctDataList)
                {
                    using (SqlConnection conn = new SqlConnection(item.DBCnnStr))
                    {
                        conn.Open();

                        SqlCommand cmd = new SqlCommand();

                        cmd.CommandText = string.Format("SELECT FUserID,FName FROM t_user WHERE 1=1 {0} {1} ", strWhereUser, strWhereUserPwd);
                        cmd.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = "@FName",
                            Direction = ParameterDirection.Input,
                            DbType = DbType.String,
                            Value = userName ?? string.Empty
                        });
                        cmd.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = "@FSID",
                            Direction = ParameterDirection.Input,
                            DbType = DbType.String,
                            Size = 255,
                            Value = sID
                        });

                        cmd.CommandType = CommandType.Text;
                        cmd.Connection = conn;
                        SqlDataReader dataReader = cmd.ExecuteReader();

                        if (dataReader != null)
                        {
                            while (dataReader.Read())
                            {
                                item.UserID = dataReader["FUserID"].ToString();
                                item.UserName = dataReader["FName"].ToString();
                                acctInfoDataList.Add(item);
                            }
                        }
                        dataReader.Close();
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return acctInfoDataList;
        }

        /// <summary>
        /// Returns the ledgers linked to openID whose linked user still exists in that ledger. Each
        /// entry carries the link's FID, FUserID and FIsDefault and the user's current FName. Links
        /// to ledgers missing from UEHelper's list, or whose user row is gone, are left out. No
        /// password is checked here.
        /// </summary>
        public IList<AcctInfoData> GetAcctInfoListByOpenID(string openID)
        {
            IList<AcctInfoData> acctInfoDataList = new List<AcctInfoData>();
            try
            {
                List<UEAcctItemEntity> listAcctInfor = UEHelper.GetAcctInforList();
                if (listAcctInfor == null || listAcctInfor.Count == 0)
                {
                    return acctInfoDataList;
                }

                IList<AcctInfoData> acctDataList = new List<AcctInfoData>();
                SQLDBHelper sqlDBHelper = new SQLDBHelper(GetPublicDBCnnString());
                // Only the openID is filtered, so one ledger yields several entries when the
                // openID is linked to it for more than one user.
                string strSQL = string.Format(@"SELECT FID,FAcctID, FUserID, FIsDefault FROM t_op_OpenUser b WHERE FOpenID = '{0}'", EscapeSqlLiteral(openID));
                DataTable dt = sqlDBHelper.QueryToDataTable(strSQL);
                if (dt != null)
                {
                    foreach (UEAcctItemEntity item in listAcctInfor)
                    {
                        for (int i = 0; i < dt.Rows.Count; i++)
                        {
                            // A link is kept only when its FAcctID equals a listed ledger's AcctID
                            // as a string, so links to ledgers UEHelper no longer reports are
                            // dropped here.
                            if (dt.Rows[i]["FAcctID"].ToString() == item.AcctID)
                            {
                                AcctInfoData acctData = new AcctInfoData();
                                acctData.AcctNumber = item.AcctNumber;
                                acctData.AcctName = item.AcctName;
                                acctData.DBCnnStr = item.AcctConnectString;
                                acctData.AcctID = item.AcctID;
                                acctData.CompanyName = "";
                                acctData.Description = "";
                                acctData.DBName = item.AcctDBName;
                                acctData.Edition = "";
                                acctData.IndustryType = "";
                                acctData.ID = dt.Rows[i]["FID"].ToString();
                                acctData.OpenID = openID;
                                acctData.UserID = dt.Rows[i]["FUserID"].ToString();
                                acctData.UserName = "";
                                acctData.IsDefault = dt.Rows[i]["FIsDefault"].ToString();
                                acctData.UserPassword = "";

                                acctDataList.Add(acctData);
                            }
                        }
                    }
                }

                if (acctDataList.Count == 0)
                {
                    return acctInfoDataList;
                }

                SQLDBHelper sqlDBHelperAccount = null;


                foreach (AcctInfoData item in acctDataList)
                {
                    // A new helper per ledger, because each ledger has its own connection string.
                    sqlDBHelperAccount = new SQLDBHelper(item.DBCnnStr);
                    // UserID comes from t_op_OpenUser and is bound as a parameter.
                    string sqlstr = "SELECT FUserID,FName FROM t_user WHERE 1=1 and FUserID = @FUserID";
                    DataTable userdt = sqlDBHelperAccount.QueryToDataTable(sqlstr, new SqlParameter("@FUserID", item.UserID));
                    if (userdt != null && userdt.Rows.Count > 0)
                    {
                        // Only the first matching row's FName is used; the entry is dropped when
                        // the user no longer exists in that ledger.
                        item.UserName = userdt.Rows[0]["FName"].ToString();
                        acctInfoDataList.Add(item);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            return acctInfoDataList;
        }

        /// <summary>
        /// Brings t_op_OpenUser for openID in line with sourceAcctInfoDataList. Defaults are
        /// cleared, each item is inserted or updated with its AcctID, UserID, UserName and
        /// IsDefault, and links to ledgers missing from UEHelper's list are deleted. Returns true
        /// once all statements have run; a failure is rethrown rather than returned as false. Links
        /// not named in the list keep their rows unless their ledger is gone.
        /// </summary>
        public bool UpdateAcctInfoList(string openID, IList<AcctInfoData> sourceAcctInfoDataList)
        {
            bool ret = false;
            try
            {
                SQLDBHelper sqlDBHelper = new SQLDBHelper(GetPublicDBCnnString());
                string strSQL = "";

                strSQL = string.Format(@"
                                UPDATE t_op_OpenUser SET FIsDefault=0 WHERE FOpenID = '{0}' ", EscapeSqlLiteral(openID));
                // Clearing every FIsDefault for this openID first means only the flags written by
                // the loop below remain; without this step an earlier default would survive beside
                // a new one.
                sqlDBHelper.ExecuteSQL(strSQL);
                foreach (AcctInfoData item in sourceAcctInfoDataList)
                {
                    // A row counts as existing if its FID matches, or if its openID, ledger and
                    // user match; the UPDATE targets the same rows, so an item with an empty ID
                    // updates the row it matches.
                    strSQL = string.Format(@"
                            IF NOT EXISTS(SELECT 'X' FROM t_op_OpenUser WHERE FID = '{4}' Or (FOpenID = '{0}' and FAcctID = '{1}' and FUserID = '{2}'))
                                INSERT INTO t_op_OpenUser(FOpenID, FAcctID, FUserID, FUserName,FIsDefault) VALUES('{0}','{1}','{2}',N'{3}','{5}')
                            ELSE
                                UPDATE t_op_OpenUser SET FOpenID = '{0}', FAcctID = '{1}', FUserID = '{2}', FUserName = N'{3}',FIsDefault='{5}' WHERE FID = '{4}' Or (FOpenID = '{0}' and FAcctID = '{1}' and FUserID = '{2}') ", EscapeSqlLiteral(openID), EscapeSqlLiteral(item.AcctID), EscapeSqlLiteral(item.UserID), EscapeSqlLiteral(item.UserName), EscapeSqlLiteral(item.ID), EscapeSqlLiteral(item.IsDefault));
                    // Each item is sent as its own batch, in list order.
                    sqlDBHelper.ExecuteSQL(strSQL);
                }
                //最後刪除不存在的數據庫數據
                DeleteNotExistDatas(openID);
                ret = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ret;
        }
        
        /// <summary>
        /// 刪除不存在的數據庫記錄
        /// </summary>
        private void DeleteNotExistDatas(string openID)
        {
            try
            {
                // With no ledgers this returns before building the ID list, so the statement never
                // becomes "not in ()", which SQL Server would reject.
                List<UEAcctItemEntity> listAcctInfor = UEHelper.GetAcctInforList();
                if (listAcctInfor == null || listAcctInfor.Count == 0)
                {
                    return;
                }
                StringBuilder sbAcctIDs = new StringBuilder();
                // Builds a comma-separated list; AcctIDs 1, 5 and 7 give "FAcctID not in (1,5,7)",
                // so any link of this openID to another ledger is deleted.
                foreach (UEAcctItemEntity db in listAcctInfor)
                {
                    if (sbAcctIDs.ToString() == "")
                    {
                        sbAcctIDs.Append(db.AcctID);
                    }
                    else
                    {
                        sbAcctIDs.Append("," + db.AcctID);
                    }
                }
                SQLDBHelper sqlDBHelper = new SQLDBHelper(GetPublicDBCnnString());
                string strSQL = string.Format(@"delete t_op_OpenUser where  FOpenID = '{0}' and FAcctID not in ({1})", EscapeSqlLiteral(openID),sbAcctIDs);
                sqlDBHelper.ExecuteSQL(strSQL);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Same quote doubling as the KIC version: O'Neil becomes O''Neil, and null becomes an
        /// empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
