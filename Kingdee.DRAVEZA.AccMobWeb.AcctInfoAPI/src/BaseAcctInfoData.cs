/*
 * Looks up account sets and user bindings across a public-center database and one business
 * database per account set, with the product ID fixed at construction choosing the connection
 * strings. GetAcctInfoList, CheckUserAndPassWord and GetAcctInfoListNoOpenID follow the same two
 * passes: read account sets from t_ad_kdAccount_gl, then query t_user in each business database by
 * name and a password key. GetSID builds that key by prefixing a fixed salt and packing the
 * UTF-16LE bytes through BinaryToString, and GetPswFilterSql adds the matching condition. Bindings
 * between an openID and account sets are kept in t_op_OpenUser and are read, upserted and deleted
 * through the public-center connection.
 */
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace Kingdee.DRAVEZA.AccMobWeb.AcctInfoAPI
{
    /// <summary>
    /// （数据层）账套信息服务（侧重数据层，外部调用时请使用 BaseAcctInfoData ）
    /// </summary>
    public class BaseAcctInfoData : IAcctInfoData
    {


        /// <summary>
        /// Set only by the constructor; both connection-string switches upper-case it, so matching
        /// ignores case, and a null ID throws NullReferenceException on the first database call.
        /// </summary>
        private string m_productId;
        /// <summary>
        /// Static, so once any instance loads the public string for product S1S011S001, every
        /// instance in the process reuses it; null or empty means not loaded yet.
        /// </summary>
        private static string m_UEPublicCnnStr;

        /// <summary>
        /// 获取公共中心连接字符串
        /// </summary>
        /// <returns></returns>
        public string GetPublicDBCnnString()
        {
            // IDs not listed fall to the default, which returns the same AcctCtl string as
            // S1S006S001; all fixed strings target the local default instance with Windows
            // integrated authentication.
            switch (m_productId.ToUpper())
            {
                case "S1S006S001":
                    return "Initial Catalog=AcctCtl;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
                case "S1S003S002":
                case "S1S003S003":
                case "S1S003S001":
                case "S1S003S004":
                    return "Initial Catalog=AcctCommerce;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
                case "S1S004S001":
                    return "Initial Catalog=AcctRetail;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
                case "S1S011S001":
                    // Only this product resolves its public database through UEHelper, via the
                    // cached lookup below.
                    return this.GetUEPublicDBCnnString();
                case "S1S013S001":
                    return "Initial Catalog=AcctOEM;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
                default:
                    return "Initial Catalog=AcctCtl;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
            }
        }

        /// <summary>
        /// Maps an account set's FDBName to its business connection string; for the listed products
        /// the name becomes the catalog, e.g. "AIS01" gives "Initial Catalog=AIS01;Data
        /// Source=.;…", while unknown product IDs ignore the name and return the AcctCtl string.
        /// </summary>
        private string GetBizDBCnnString(string bizDBName)
        {
            switch (m_productId.ToUpper())
            {
                case "S1S006S001":
                case "S1S003S002":
                case "S1S003S003":
                case "S1S003S001":
                case "S1S003S004":
                case "S1S004S001":
                case "S1S013S001":
                    return string.Format("Initial Catalog={0};Data Source=.;Integrated Security=SSPI;Persist Security Info=False;", bizDBName);
                case "S1S011S001":
                    // For this product the business connection string comes from UEHelper instead
                    // of the local template.
                    return UEHelper.GetBizAcctCnnStr(bizDBName);
                default:
                    return "Initial Catalog=AcctCtl;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
            }
        }

        /// <summary>
        /// The first call asks UEHelper for a master connection string and derives the public one
        /// from it; later calls return the cached value while it is non-empty.
        /// </summary>
        private string GetUEPublicDBCnnString()
        {
            if (!string.IsNullOrEmpty(m_UEPublicCnnStr))
                return m_UEPublicCnnStr;

            bool isExists;
            string UEMasterCnnStr = UEHelper.GetUEMasterDBConnectionStr(out isExists);
            // Storing the result in the static field lets later instances skip both UEHelper
            // calls.
            m_UEPublicCnnStr = UEHelper.GetUEPublicConnectionStr(UEMasterCnnStr);
            return m_UEPublicCnnStr;
        }

        /// <summary>
        /// Only stores the ID; no database is touched until a query method runs.
        /// </summary>
        public BaseAcctInfoData(string productID)
        {
            m_productId = productID;
        }

        /// <summary>
        /// 转义SQL文本中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a '…' literal, e.g. O'Brien
            // becomes O''Brien; null becomes an empty string.
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// 获取账套信息，通过用户名和密码
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public IList<AcctInfoData> GetAcctInfoList(string userName, string password)
        {
            // Holds only account sets whose t_user matched the name and password key; an account
            // set is added once per matching row, each time as the same object carrying the last
            // row's user fields.
            IList<AcctInfoData> dataList = new List<AcctInfoData>();
            try
            {
                //1、第一次：读取公用中心数据库中当前用户下的账套列表
                IList<AcctInfoData> publicDataList = new List<AcctInfoData>();
                SQLDBHelper helper = new SQLDBHelper(GetPublicDBCnnString());
                // Reads every account set without a user filter; per-user filtering happens in the
                // business databases below.
                string sqlText = "SELECT * FROM t_ad_kdAccount_gl";
                DataTable dt = helper.QueryToDataTable(sqlText);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {

                        publicDataList.Add(new AcctInfoData()
                        {
                            AcctNumber = dr["FAcctNumber"].ToString(),
                            AcctName = dr["FAcctName"].ToString(),
                            AcctID = dr["FAcctID"].ToString(),
                            CompanyName = dr["FCompanyName"].ToString(),
                            Description = dr["FDescription"].ToString(),
                            DBName = dr["FDBName"].ToString()
                            //这里不处理Edition与IndustryType等字段的获取 ，当前只返回认证所需要的最少的业务字段
                            , Edition = ""
                            , IndustryType = ""
                            , ID = ""
                            , OpenID = ""
                            , UserID = ""
                            , UserName = ""
                            , UserPassword = ""
                        });
                    }
                }
                //2、第二次：对每个账套，遍历判断（根据用户名和密码判断，不处理多账户的情况）用户是否有用，
                //针对有权限的账户放入返回结果集中；（用户账户默认登名字不会重复，按以前的逻辑处理）

                Object SID = GetSID(password);

                // The WHERE fragments are fixed text; user input reaches the query only through
                // @FName and @FSID.
                string filterSql = " and FName = @FName ";
                // GetPswFilterSql always references @FSID, which is why both parameters are added
                // to every command.
                string filterPswSql = GetPswFilterSql(password);

                foreach (AcctInfoData acctInfoItem in publicDataList)
                {
                    // Each account set gets its own connection; an error opening or querying any
                    // one of them propagates, so no partial list is returned.
                    string dbCnnStr = GetBizDBCnnString(acctInfoItem.DBName);
                    using (SqlConnection cnn = new SqlConnection(dbCnnStr))
                    {
                        cnn.Open();

                        SqlCommand cmd = new SqlCommand();
                        cmd.CommandText = string.Format("SELECT FUserID,FName FROM t_user WHERE 1=1 {0} {1}", filterSql, filterPswSql);
                        // The derived key is bound as a string of up to 255 characters.
                        cmd.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = "@FSID",
                            Direction = ParameterDirection.Input,
                            DbType = DbType.String,
                            Size = 255,
                            Value = SID
                        });
                        // A null user name is bound as an empty string, so it matches only users
                        // whose FName is empty.
                        cmd.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = "@FName",
                            Direction = ParameterDirection.Input,
                            DbType = DbType.String,
                            Value = userName ?? string.Empty
                        });
                        cmd.CommandType = CommandType.Text;
                        cmd.Connection = cnn;

                        SqlDataReader reader = cmd.ExecuteReader();
                        if (reader != null)
                        {
                            while (reader.Read())
                            {
                                // Writes the user fields onto the object built in the first pass,
                                // so each result carries both account and user data.
                                acctInfoItem.UserID = reader["FUserID"].ToString();
                                acctInfoItem.UserName = reader["FName"].ToString();
                                dataList.Add(acctInfoItem);
                            }
                        }
                        // The using block still disposes the connection if ExecuteReader or Read
                        // throws before these lines.
                        reader.Close();
                        cnn.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions are passed on to the caller; none is swallowed here.
                throw exc;
            }
            // Empty list when no account set matches.
            return dataList;
        }

        /// <summary>
        /// 校验用户名和密码，在任一账套中存在即通过
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <returns></returns>
        public bool CheckUserAndPassWord(string userName, string password)
        {
            // Becomes true when at least one account set's t_user holds a row matching the name
            // and password key.
            bool isExists = false;

            //1、第一次：读取公用中心数据库中当前用户下的账套列表
            try
            {
                List<string> publicDataList = new List<string>();
                SQLDBHelper helper = new SQLDBHelper(GetPublicDBCnnString());
                string sqlText = "SELECT * FROM t_ad_kdAccount_gl";
                DataTable dt = helper.QueryToDataTable(sqlText);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Only database names are kept, since no account data is returned.
                        publicDataList.Add(dr["FDBName"].ToString());
                    }
                }
                //2、第二次：对每个账套，遍历判断（根据用户名和密码判断，不处理多账户的情况）用户是否有用，
                //针对有权限的账户放入返回结果集中；（用户账户默认登名字不会重复，按以前的逻辑处理）

                Object SID = GetSID(password);

                string filterSql = " and FName = @FName ";
                string filterPswSql = GetPswFilterSql(password);

                foreach (string dbName in publicDataList)
                {
                    // The loop goes on through the remaining account sets even after a match, so a
                    // failing later database still raises an exception.
                    string dbCnnStr = GetBizDBCnnString(dbName);
                    using (SqlConnection cnn = new SqlConnection(dbCnnStr))
                    {
                        cnn.Open();

                        SqlCommand cmd = new SqlCommand();
                        cmd.CommandText = string.Format("SELECT FUserID,FName FROM t_user WHERE 1=1 {0} {1} ", filterSql, filterPswSql);
                        cmd.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = "@FSID",
                            Direction = ParameterDirection.Input,
                            DbType = DbType.String,
                            Size = 255,
                            Value = SID
                        });
                        cmd.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = "@FName",
                            Direction = ParameterDirection.Input,
                            DbType = DbType.String,
                            Value = userName ?? string.Empty
                        });
                        cmd.CommandType = CommandType.Text;
                        cmd.Connection = cnn;

                        SqlDataReader reader = cmd.ExecuteReader();
                        if (reader != null)
                        {
                            while (reader.Read())
                            {
                                // This break leaves only the row loop for the current database,
                                // not the account-set loop.
                                isExists = true;
                                break;
                            }
                        }
                        reader.Close();
                        cnn.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return isExists;
        }


        /// <summary>
        /// 获取账套信息，通过账户和密码，属于基础数据 ，不需要用openID绑定
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="password"></param>
        /// <param name="openID"></param>
        /// <returns></returns>
        public IList<AcctInfoData> GetAcctInfoListNoOpenID(string userName, string password, string openID)
        {
            IList<AcctInfoData> dataList = new List<AcctInfoData>();
            try
            {
                // Returns null rather than an empty list when the credentials match no account
                // set; callers must handle both.
                if (!CheckUserAndPassWord(userName, password))
                {
                    return null;
                }
                //1、第一次：读取公用中心数据库中当前用户下的账套列表
                IList<AcctInfoData> publicDataList = new List<AcctInfoData>();
                SQLDBHelper helper = new SQLDBHelper(GetPublicDBCnnString());
                //只返回没有绑定过的账套  
                string sqlText = string.Format("SELECT * FROM t_ad_kdAccount_gl WHERE FacctID not in ( SELECT FacctID FROM t_op_OpenUser a where a.FAcctID = FAcctID AND a.FUserName = N'{0}' AND a.FOpenID = N'{1}') ", EscapeSqlText(userName), EscapeSqlText(openID));
                DataTable dt = helper.QueryToDataTable(sqlText);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        publicDataList.Add(new AcctInfoData()
                        {
                            AcctNumber = dr["FAcctNumber"].ToString(),
                            AcctName = dr["FAcctName"].ToString(),
                            AcctID = dr["FAcctID"].ToString(),
                            CompanyName = dr["FCompanyName"].ToString(),
                            Description = dr["FDescription"].ToString(),
                            DBName = dr["FDBName"].ToString()
                            //这里不处理Edition与IndustryType等字段的获取 ，当前只返回认证所需要的最少的业务字段
                            , Edition = ""
                            , IndustryType = ""
                            , ID = ""
                            , OpenID = ""
                            , UserID = ""
                            , UserName = ""
                            , UserPassword = ""
                        });
                    }
                }
                //2、第二次：对每个账套，遍历判断（根据用户名和密码判断，不处理多账户的情况）用户是否有用，
                //针对有权限的账户放入返回结果集中；（用户账户默认登名字不会重复，按以前的逻辑处理）

                Object SID = GetSID(password);

                // Same second pass as GetAcctInfoList, run only over the account sets kept above.
                string filterSql = " and FName = @FName ";
                string filterPswSql = GetPswFilterSql(password);

                foreach (AcctInfoData acctInfoItem in publicDataList)
                {
                    string dbCnnStr = GetBizDBCnnString(acctInfoItem.DBName);
                    using (SqlConnection cnn = new SqlConnection(dbCnnStr))
                    {
                        cnn.Open();

                        SqlCommand cmd = new SqlCommand();
                        cmd.CommandText = string.Format("SELECT FUserID,FName FROM t_user WHERE 1=1 {0} {1} ", filterSql, filterPswSql);
                        cmd.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = "@FSID",
                            Direction = ParameterDirection.Input,
                            DbType = DbType.String,
                            Size = 255,
                            Value = SID
                        });
                        cmd.Parameters.Add(new SqlParameter()
                        {
                            ParameterName = "@FName",
                            Direction = ParameterDirection.Input,
                            DbType = DbType.String,
                            Value = userName ?? string.Empty
                        });
                        cmd.CommandType = CommandType.Text;
                        cmd.Connection = cnn;

                        SqlDataReader reader = cmd.ExecuteReader();
                        if (reader != null)
                        {
                            while (reader.Read())
                            {
                                // As above, several matching rows append the same object again.
                                acctInfoItem.UserID = reader["FUserID"].ToString();
                                acctInfoItem.UserName = reader["FName"].ToString();
                                dataList.Add(acctInfoItem);
                            }
                        }
                        reader.Close();
                        cnn.Close();
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return dataList;
        }


        /// <summary>
        /// 根据OpenID获取账套信息
        /// </summary>
        /// <param name="openID"></param>
        /// <returns></returns>
        public IList<AcctInfoData> GetAcctInfoListByOpenID(string openID)
        {
            // Returns account sets bound to openID, each with the bound user's name looked up in
            // its business database.
            IList<AcctInfoData> dataList = new List<AcctInfoData>();
            try
            {
                //1、第一次：读取过服务器中当前openID下的绑定的账套列表
                IList<AcctInfoData> publicDataList = new List<AcctInfoData>();
                SQLDBHelper helper = new SQLDBHelper(GetPublicDBCnnString());
                //左连接出 FIsDefault 默认账套
                string sqlText = string.Format("SELECT a.FAcctNumber,a.FAcctName,a.FAcctID,a.FCompanyName,a.FDescription,a.FDBName, b.FID, b.FUserID, b.FIsDefault FROM t_ad_kdAccount_gl a left join  t_op_OpenUser b on a.FAcctID = b.FacctID WHERE 1=1 and b.FOpenID = '{0}'", EscapeSqlText(openID));
                DataTable dt = helper.QueryToDataTable(sqlText);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // ID, UserID and IsDefault come from the binding row and are what
                        // UpdateAcctInfoList and DeleteAcctInfoList later match on.
                        publicDataList.Add(new AcctInfoData()
                        {
                            AcctNumber = dr["FAcctNumber"].ToString(),
                            AcctName = dr["FAcctName"].ToString(),
                            AcctID = dr["FAcctID"].ToString(),
                            CompanyName = dr["FCompanyName"].ToString(),
                            Description = dr["FDescription"].ToString(),
                            DBName = dr["FDBName"].ToString()
                            //这里不处理Edition与IndustryType等字段的获取 ，当前只返回认证所需要的最少的业务字段
                            , Edition = ""
                            , IndustryType = ""
                            , ID = dr["FID"].ToString()
                            , OpenID = openID
                            , UserID = dr["FUserID"].ToString()
                            , UserName = ""
                            , IsDefault = dr["FIsDefault"].ToString()
                            , UserPassword = ""
                        });
                    }
                }
                //2、第二次：对每个账套，遍历查找 UserID 对应的 Name ，并返回最终的结果列表
                SQLDBHelper helperTemp = null;
                foreach (AcctInfoData acctInfoItem in publicDataList)
                {
                    string dbCnnStr = GetBizDBCnnString(acctInfoItem.DBName);
                    helperTemp = new SQLDBHelper(dbCnnStr);
                    // Only the first returned row's FName is used.
                    string sqlTextT = string.Format("SELECT FUserID,FName FROM t_user WHERE 1=1 and FUserID = '{0}'", EscapeSqlText(acctInfoItem.UserID));
                    DataTable dtTemp = helperTemp.QueryToDataTable(sqlTextT);
                    // Bindings whose FUserID is no longer in t_user are left out of the result but
                    // not deleted.
                    if (dtTemp != null && dtTemp.Rows.Count > 0)
                    {
                        acctInfoItem.UserName = dtTemp.Rows[0]["FName"].ToString();
                        dataList.Add(acctInfoItem);
                    }
                }
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return dataList;
        }

        /// <summary>
        /// 遍历保存多个账套信息
        /// </summary>
        /// <param name="openID"></param>
        /// <param name="sourceAcctInfoDataList"></param>
        /// <returns></returns>
        public bool UpdateAcctInfoList(string openID, IList<AcctInfoData> sourceAcctInfoDataList)
        {
            // Order matters: default flags for the openID are cleared first, so afterwards only
            // items whose IsDefault is set stay default, and orphan bindings are removed last; a
            // null list throws after the flags are already cleared.
            bool isOk = false;
            try
            {
                SQLDBHelper help = new SQLDBHelper(GetPublicDBCnnString());
                //先清除当前openID下所有账套的默认标记
                string sqlString = "";
                sqlString = string.Format(@"
                                UPDATE t_op_OpenUser SET FIsDefault=0 WHERE FOpenID = '{0}' "
                                    , EscapeSqlText(openID));
                help.ExecuteSQL(sqlString);

                foreach (AcctInfoData item in sourceAcctInfoDataList)
                {
                    // A row exists if FID equals the item ID or the openID, AcctID and UserID all
                    // match; then every such row is overwritten, otherwise one is inserted. Items
                    // from GetAcctInfoList have ID "", so they match by the triple only; e.g.
                    // AcctID "A1", UserID "16" updates this openID's A1/16 binding or inserts it.
                    sqlString = string.Format(@"
                            IF NOT EXISTS(SELECT 'X' FROM t_op_OpenUser WHERE FID = '{4}' Or (FOpenID = '{0}' and FAcctID = '{1}' and FUserID = '{2}'))
                                INSERT INTO t_op_OpenUser(FOpenID, FAcctID, FUserID, FUserName,FIsDefault) VALUES('{0}','{1}','{2}',N'{3}','{5}')
                            ELSE
                                UPDATE t_op_OpenUser SET FOpenID = '{0}', FAcctID = '{1}', FUserID = '{2}', FUserName = N'{3}',FIsDefault='{5}' WHERE FID = '{4}' Or (FOpenID = '{0}' and FAcctID = '{1}' and FUserID = '{2}') "
                                    , EscapeSqlText(openID), EscapeSqlText(item.AcctID), EscapeSqlText(item.UserID), EscapeSqlText(item.UserName), EscapeSqlText(item.ID), EscapeSqlText(item.IsDefault));
                    help.ExecuteSQL(sqlString);
                }
                //删除已经不存在的账套对应关系
                DeleteNotExistDatas(openID);
                // Reached only when no statement threw, so the method never returns false.
                isOk = true;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return isOk;
        }

        /// <summary>
        /// 删除不存在的账套数据
        /// </summary>
        /// <param name="openID"></param>
        private void DeleteNotExistDatas(string openID)
        {
            try
            {
                // Removes this openID's bindings whose FAcctID no longer exists in
                // t_ad_kdAccount_gl; other openIDs' bindings are untouched.
                string sqlString = string.Format(@"delete t_op_OpenUser where FAcctID not in ( select FAcctID from t_ad_kdAccount_gl) and FOpenID = '{0}' ", EscapeSqlText(openID));
                SQLDBHelper help = new SQLDBHelper(GetPublicDBCnnString());
                help.ExecuteSQL(sqlString);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }

        /// <summary>
        /// 删除多个账套绑定信息
        /// </summary>
        /// <param name="sourceAcctInfoDataList"></param>
        /// <returns></returns>
        public bool DeleteAcctInfoList(IList<AcctInfoData> sourceAcctInfoDataList)
        {
            bool isOk = false;
            try
            {
                // An empty list returns true without a query, since an empty IN () list is not
                // valid SQL.
                if (sourceAcctInfoDataList == null || sourceAcctInfoDataList.Count == 0)
                {
                    return true;
                }
                StringBuilder fIDs = new StringBuilder();
                foreach (AcctInfoData item in sourceAcctInfoDataList)
                {
                    // Builds a comma-separated list of quoted IDs, e.g. IDs 5 and 7 give '5','7';
                    // an item with an empty ID adds ''.
                    if (fIDs.ToString() == "")
                    {
                        fIDs.Append("'" + EscapeSqlText(item.ID) + "'");
                    }
                    else
                    {
                        fIDs.Append(",'" + EscapeSqlText(item.ID) + "'");
                    }
                }
                string sqlString = string.Format(@"delete t_op_OpenUser where  FID in ({0})", fIDs.ToString());
                SQLDBHelper help = new SQLDBHelper(GetPublicDBCnnString());
                help.ExecuteSQL(sqlString);
                isOk = true;
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return isOk;
        }

        /// <summary>
        /// Prepends a fixed salt, encodes as UTF-16LE and packs the bytes into printable
        /// characters; null concatenates like an empty string, so null and "" give the same key.
        /// </summary>
        protected Object GetSID(string password)
        {
            string strSID = string.Empty;

            try
            {
                // Changing this value changes every derived key, so stored FSID values would stop
                // matching.
                string salt = "<PASSWORD_SALT>";
                string str = salt + password;

                byte[] sourceArray = System.Text.Encoding.Unicode.GetBytes(str);
                strSID = BinaryToString(sourceArray);
            }
            catch (Exception exc)
            {
                throw exc;
            }
            return strSID;
        }

        /// <summary>
        /// 密码过滤条件：a user with no stored password (empty or NULL FSID) matches only an empty
        /// password.
        /// </summary>
        /// <param name="password">密码</param>
        protected string GetPswFilterSql(string password)
        {
            // A non-empty password must equal FSID exactly; an empty or null one also matches
            // users whose FSID is NULL or empty.
            return string.IsNullOrEmpty(password) ? " and (FSID = @FSID OR ISNULL(FSID, '') = '') " : " and FSID = @FSID ";
        }

        /// <summary>
        /// Packs bytes six bits at a time, each group g becoming character code g+32, so codes run
        /// from 32 to 95. Example: bytes 0x41,0x00 are bits 010000 010000 0000, giving 16, 16 and a
        /// zero-padded 0, i.e. codes 48,48,32, the string "00 ".
        /// </summary>
        protected string BinaryToString(byte[] sourceByteArray)
        {
            List<byte> tarByteLst = new List<byte>(); //目标字节队列
            string resStr = "";
            int tarNum;       //目标数字
            // interValue holds the bits not yet emitted, and intervalByteNum is two to the power
            // of their count, starting at 1 for none.
            int interValue = 0; //中间容器数值
            int intervalByteNum = 1;   //容器中包含的字节数

            #region  二进制按6Bit压缩
            for (tarNum = 0; tarNum < sourceByteArray.Count(); tarNum++)
            {
                // Appending a byte shifts the pending bits left by eight.
                interValue = interValue * 256 + sourceByteArray[tarNum];
                intervalByteNum *= 256;

                // Emits the top six pending bits while at least six remain; afterwards fewer than
                // six are left, so interValue stays below 2^14 and cannot overflow.
                while (intervalByteNum >= 64)
                {
                    intervalByteNum = intervalByteNum / 64;
                    tarByteLst.Add(Convert.ToByte((interValue / intervalByteNum) + 32));
                    // The zero high byte makes each code decode to one character under UTF-16LE
                    // below.
                    tarByteLst.Add(Convert.ToByte(0));
                    interValue = (interValue % intervalByteNum);
                }
            }

            // Two or four leftover bits are shifted up and padded with zeros to form a final
            // group.
            if (intervalByteNum > 1)
            {
                interValue = interValue * 64;
                tarByteLst.Add(Convert.ToByte((interValue / intervalByteNum) + 32));
                tarByteLst.Add(Convert.ToByte(0));
            }

            #endregion

            // Gives one character per 6-bit group, so n input bytes yield ceil(8n/6) characters.
            resStr = System.Text.Encoding.Unicode.GetString(tarByteLst.ToArray());
            return resStr;
        }
    }
}
