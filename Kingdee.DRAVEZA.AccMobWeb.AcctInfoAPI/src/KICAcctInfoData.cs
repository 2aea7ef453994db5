/*
 * Looks up which ledgers a user can sign in to for one product. It reads ledger rows from the
 * public database, then checks the user's name and password inside each ledger's own database. The
 * product ID given to the constructor picks the FEdition and FIndustryType filters for the ledger
 * query. Every public method follows the same path: filter t_ad_kdAccount_gl, open each ledger
 * database on localhost with Windows authentication, and query t_user with @FName, @FSID and the
 * base class's password fragment. GetAcctInfoListNoOpenID first calls CheckUserAndPassWord, then
 * skips ledgers already linked to the user name and openID in t_op_OpenUser.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Kingdee.DRAVEZA.AccMobWeb.AcctInfoAPI
{
    public class KICAcctInfoData : BaseAcctInfoData, IAcctInfoData
    {
        /// <summary>
        /// Product ID read by the switch in each public method to choose which rows of
        /// t_ad_kdAccount_gl are read; it is also handed to the base constructor.
        /// </summary>
        private string m_productId;

        /// <summary>
        /// The same ID goes to the base class and to m_productId; nothing else is prepared here, so
        /// each call opens its own connections.
        /// </summary>
        public KICAcctInfoData(string productID)
            : base(productID)
        {
            m_productId = productID;
        }

        /// <summary>
        /// Returns one entry per t_user row that matches userName and the password filter, across
        /// every ledger of the product; an entry holds the ledger's fields plus the matched FUserID
        /// and FName. Ledgers with no matching row are left out, so a wrong password yields an
        /// empty list rather than an error.
        /// </summary>
        public IList<AcctInfoData> GetAcctInfoList(string userName, string password)
        {
            IList<AcctInfoData> acctInfoDataList = new List<AcctInfoData>();
            // Any failure, such as a ledger database that cannot be opened, stops the whole scan
            // and reaches the caller; entries gathered before it are dropped.
            try
            {
                string strWhereEdition = "";
                string strIndustryType = "";
                // Maps the product ID to extra WHERE clauses; for example "S1S003S004" yields
                // "WHERE 1=1 and FEdition = 4 and FIndustryType = 1". Any other ID falls to
                // default, both strings stay empty and every ledger row is read.
                switch (m_productId)
                {
                    case "S1S003S001":
                        strWhereEdition = "and FEdition = 1";
                        strIndustryType = "and FIndustryType = 0 ";
                        break;
                    case "S1S003S002":
                        strWhereEdition = "and FEdition = 2";
                        strIndustryType = "and FIndustryType = 0 ";
                        break;
                    case "S1S003S003":
                        strWhereEdition = "and FEdition = 4";
                        strIndustryType = "and FIndustryType = 0 ";
                        break;
                    case "S1S003S004":
                        strWhereEdition = "and FEdition = 4";
                        strIndustryType = "and FIndustryType = 1 ";
                        break;
                    default:
                        break;
                }
                IList<AcctInfoData> acctDataList = new List<AcctInfoData>();

                SQLDBHelper sqlDBHelper = new SQLDBHelper(GetPublicDBCnnString());
                // The "1=1" lets each fragment start with "and" whether or not it is empty. The
                // fragments are fixed literals chosen by the switch, not caller input.
                string strSQL = string.Format(@"SELECT * FROM t_ad_kdAccount_gl WHERE 1=1 {0} {1}", strWhereEdition, strIndustryType);
                DataTable dt = sqlDBHelper.QueryToDataTable(strSQL);
                AcctInfoData acctInfoData;
                // A null table is treated like no ledgers, and the method goes on to return an
                // empty list.
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        acctInfoData = new AcctInfoData();
                        // Each value goes through ToString, so a DBNull column becomes an empty
                        // string instead of throwing.
                        acctInfoData.AcctNumber = dr["FAcctNumber"].ToString();
                        acctInfoData.AcctName = dr["FAcctName"].ToString();
                        acctInfoData.AcctID = dr["FAcctID"].ToString();
                        acctInfoData.CompanyName = dr["FCompanyName"].ToString();
                        acctInfoData.Description = dr["FDescription"].ToString();
                        acctInfoData.DBName = dr["FDBName"].ToString();
                        acctInfoData.Edition = dr["FEdition"].ToString();
                        acctInfoData.IndustryType = dr["FIndustryType"].ToString();

                        // User fields start empty; UserID and UserName are filled later, only for
                        // ledgers where the user is found.
                        acctInfoData.ID = "";
                        acctInfoData.OpenID = "";
                        acctInfoData.UserID = "";
                        acctInfoData.UserName = "";
                        acctInfoData.UserPassword = "";

                        acctDataList.Add(acctInfoData);
                    }
                }

                // Computed once before the loop, because the same SID and password fragment serve
                // every ledger database.
                object sID = GetSID(password);
                string strWhereUser = " and FName = @FName ";
                // A row with an empty or NULL FSID, a user with no stored password, matches only an
                // empty password.
                string strWhereUserPwd = GetPswFilterSql(password);

                // Ledgers are checked in the order the public query returned them, and the result
                // keeps that order.
                foreach (AcctInfoData item in acctDataList)
                {
                    // Each ledger database is reached on the local SQL Server with the process's
                    // Windows identity; DBName comes straight from the public table row.
                    string strDBCnn = string.Format(@"Integrated Security=SSPI;Data Source=localhost;Initial Catalog={0}", item.DBName);
                    using (SqlConnection conn = new SqlConnection(strDBCnn))
                    {
                        conn.Open();

                        SqlCommand cmd = new SqlCommand();

                        // Only the fixed fragments are formatted into the text; the user name and
                        // SID are bound as @FName and @FSID. A null userName is sent as an empty
                        // string, and @FSID is capped at 255 characters.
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
                            // Each matching row writes its FUserID and FName into item and adds
                            // item to the result, so a ledger is added once for each matching row.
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
        /// Returns true if the name and password match a t_user row in at least one ledger database
        /// of the product. Only FDBName is needed from the ledger rows here, so no AcctInfoData
        /// objects are built.
        /// </summary>
        public bool CheckUserAndPassWord(string userName, string password)
        {
            bool ret = false;
            try
            {
                string strWhereEdition = "";
                string strIndustryType = "";
                // Same product-to-filter mapping as GetAcctInfoList; a change to one switch has to
                // be made in all three copies for the methods to agree on which ledgers exist.
                switch (m_productId)
                {
                    case "S1S003S001":
                        strWhereEdition = "and FEdition = 1";
                        strIndustryType = "and FIndustryType = 0 ";
                        break;
                    case "S1S003S002":
                        strWhereEdition = "and FEdition = 2";
                        strIndustryType = "and FIndustryType = 0 ";
                        break;
                    case "S1S003S003":
                        strWhereEdition = "and FEdition = 4";
                        strIndustryType = "and FIndustryType = 0 ";
                        break;
                    case "S1S003S004":
                        strWhereEdition = "and FEdition = 4";
                        strIndustryType = "and FIndustryType = 1 ";
                        break;
                    default:
                        break;
                }
                IList<string> listDBName = new List<string>();

                SQLDBHelper sqlDBHelper = new SQLDBHelper(GetPublicDBCnnString());
                string strSQL = string.Format(@"SELECT * FROM t_ad_kdAccount_gl WHERE 1=1 {0} {1} ", strWhereEdition, strIndustryType);
                DataTable dt = sqlDBHelper.QueryToDataTable(strSQL);
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        listDBName.Add(dr["FDBName"].ToString());
                    }
                }

                object sID = GetSID(password);
                string strWhereUser = " and FName = @FName ";
                string strWhereUserPwd = GetPswFilterSql(password);

                // Every ledger is queried in turn; an exception from any one propagates, even
                // after a match was already found.
                foreach (string acctDBName in listDBName)
                {
                    string strDBCnn = string.Format(@"Integrated Security=SSPI;Data Source=localhost;Initial Catalog={0}", acctDBName);
                    using (SqlConnection conn = new SqlConnection(strDBCnn))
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
                            // The break leaves only the read loop; the foreach still opens each
                            // remaining ledger database, and ret, once true, stays true.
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
        /// Returns null when the credentials fail CheckUserAndPassWord; otherwise it builds the
        /// list like GetAcctInfoList, but without ledgers already linked to this user name and
        /// openID. Callers must tell null apart from an empty list.
        /// </summary>
        public IList<AcctInfoData> GetAcctInfoListNoOpenID(string userName, string password, string openID)
        {
            IList<AcctInfoData> acctInfoDataList = new List<AcctInfoData>();
            try
            {
                // This check opens every ledger database once, and the loop below opens the
                // remaining ones a second time.
                if (!CheckUserAndPassWord(userName, password))
                {
                    return null;
                }

                string strWhereEdition = "";
                string strIndustryType = "";
                switch (m_productId)
                {
                    case "S1S003S001":
                        strWhereEdition = "and FEdition = 1";
                        strIndustryType = "and FIndustryType = 0 ";
                        break;
                    case "S1S003S002":
                        strWhereEdition = "and FEdition = 2";
                        strIndustryType = "and FIndustryType = 0 ";
                        break;
                    case "S1S003S003":
                        strWhereEdition = "and FEdition = 4";
                        strIndustryType = "and FIndustryType = 0 ";
                        break;
                    case "S1S003S004":
                        strWhereEdition = "and FEdition = 4";
                        strIndustryType = "and FIndustryType = 1 ";
                        break;
                    default:
                        break;
                }
                IList<AcctInfoData> acctDataList = new List<AcctInfoData>();

                SQLDBHelper sqlDBHelper = new SQLDBHelper(GetPublicDBCnnString());
                // userName and openID are embedded as N'...' literals with their quotes doubled by
                // EscapeSqlLiteral. Ledgers whose FacctID appears in t_op_OpenUser for that pair
                // are removed by the NOT IN subquery before any user check.
                string strSQL = string.Format(@"SELECT * FROM t_ad_kdAccount_gl WHERE 1=1 {0} {1} and FacctID not in ( SELECT FacctID FROM t_op_OpenUser a where a.FAcctID = FAcctID AND a.FUserName = N'{2}' AND a.FOpenID = N'{3}') ", strWhereEdition, strIndustryType, EscapeSqlLiteral(userName), EscapeSqlLiteral(openID));
                DataTable dt = sqlDBHelper.QueryToDataTable(strSQL);
                AcctInfoData acctInfoData;
                if (dt != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        acctInfoData = new AcctInfoData();
                        acctInfoData.AcctNumber = dr["FAcctNumber"].ToString();
                        acctInfoData.AcctName = dr["FAcctName"].ToString();
                        acctInfoData.AcctID = dr["FAcctID"].ToString();
                        acctInfoData.CompanyName = dr["FCompanyName"].ToString();
                        acctInfoData.Description = dr["FDescription"].ToString();
                        acctInfoData.DBName = dr["FDBName"].ToString();
                        acctInfoData.Edition = dr["FEdition"].ToString();
                        acctInfoData.IndustryType = dr["FIndustryType"].ToString();

                        acctInfoData.ID = "";
                        acctInfoData.OpenID = "";
                        acctInfoData.UserID = "";
                        acctInfoData.UserName = "";
                        acctInfoData.UserPassword = "";

                        acctDataList.Add(acctInfoData);
                    }
                }

                object sID = GetSID(password);
                string strWhereUser = " and FName = @FName ";
                // Same SID and password fragment as in the credential check, so a ledger passes
                // here only under the same rule.
                string strWhereUserPwd = GetPswFilterSql(password);

                foreach (AcctInfoData item in acctDataList)
                {
                    string strDBCnn = string.Format(@"Integrated Security=SSPI;Data Source=localhost;Initial Catalog={0}", item.DBName);
                    using (SqlConnection conn = new SqlConnection(strDBCnn))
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
        /// Doubles each single quote so the value can sit inside a quoted SQL literal; for example
        /// O'Neil becomes O''Neil. Null becomes an empty string, which matches only empty stored
        /// values.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return value == null ? "" : value.Replace("'", "''");
        }
    }
}
