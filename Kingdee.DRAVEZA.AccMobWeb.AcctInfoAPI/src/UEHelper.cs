/*
 * Loads the ledger list once through the AcctMgr component and keeps it as a static DataTable.
 * Ledger entries and SQL Server connection strings are derived from that table. Each public
 * accessor fills the cache on first use, so later calls reuse the same table without asking
 * AcctMgr again. Stored connection strings are OLE DB strings, so the code strips the SQLOLEDB
 * provider part and, where needed, swaps the catalog with SqlConnectionStringBuilder. It can also
 * probe each ledger's server for an AcctCtlUE database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using Kingdee.DRAVEZA.MobWeb.Utility;
using LanvoVan;

namespace Kingdee.DRAVEZA.AccMobWeb.AcctInfoAPI
{    
    /// <summary>
    /// UE功能帮助类
    /// </summary>
    public class UEHelper
    {
        //定义组件
        public static AcctMgr ACCTMGR = new AcctMgr();
        /// <summary>
        /// A process-wide cache of the ledger list. It is set only with a filled table, after the
        /// first fetch that succeeds, and never refreshed.
        /// </summary>
        private static DataTable m_AcctInforTable;              //账套表

        /// <summary>
        /// 填充账套表
        /// </summary>
        public static void FillAcctsTable()
        {
            // OleDbDataAdapter.Fill(DataTable, object) copies the rows of the ADO recordset into
            // the table.
            OleDbDataAdapter sda = new OleDbDataAdapter();
            ADODB.Recordset rs = null;
            try
            {
                if (m_AcctInforTable == null)
                {
                    // The table is cached only after the fetch succeeds; if the fetch throws, the
                    // error goes to the caller and the next call fetches again.
                    DataTable acctInforTable = new DataTable();
                    rs = ACCTMGR.GetAccountList();	//集团中心库所有账套信息
                    // When GetAccountList returns null, the empty table is still cached, so no
                    // later call asks AcctMgr again.
                    if (rs != null)
                    {
                        sda.Fill(acctInforTable, rs);
                    }
                    m_AcctInforTable = acctInforTable;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // The recordset is closed whether or not Fill succeeded.
                if (rs != null)
                {
                    rs.Close();
                    rs = null;
                }
                if (sda != null)
                {
                    sda = null;
                }
            }
        }
        /// <summary>
        /// 获取账套的连接字符串，根据账套的数据库名。
        /// </summary>
        /// <param name="acctDBName">账套数据库名</param>
        public static string GetBizAcctCnnStr(string acctDBName)
        {
            // An empty name returns "" without loading the table.
            if (acctDBName.Equals(string.Empty))
            {
                return "";
            }
            string acctCnnStr = "";
            if (m_AcctInforTable == null)
            {
                FillAcctsTable();
            }
            foreach (DataRow dr in m_AcctInforTable.Rows)
            {
                // Matching ignores case under the current culture, so "ACCT01" finds a row stored
                // as "acct01". The first matching row wins, and "" is returned when none matches.
                if (dr["FDBName"].ToString().Equals(acctDBName, StringComparison.CurrentCultureIgnoreCase))
                {
                    // Removing "Provider=SQLOLEDB.1;" turns the OLE DB string into one
                    // SqlConnection accepts, since SqlClient rejects a Provider keyword; other
                    // spellings of the provider are left in place.
                    acctCnnStr = dr["FConnectString"] is DBNull ? "" : dr["FConnectString"].ToString().Replace("Provider=SQLOLEDB.1;", "");
                    break;
                }
            }
            return acctCnnStr;
        }
        /// <summary>
        /// 获取运易通连接字符串
        /// </summary>
        /// <returns></returns>
        public static string GetUEPublicConnectionStr(string masterCnn)
        {
            string connStr = "";            //账套信息中连接字符串
            if (masterCnn != null)
            {
                // Keeps the server and login of masterCnn and only swaps the catalog to AcctCtlUE;
                // a null input gives "".
                connStr = GetValidCnnStr(masterCnn, "AcctCtlUE");
            }
            return connStr;
        }

        /// <summary>
        /// 获取运易通连接字符串，通过Master数据库,判断是否存在AcctCtlUE。
        /// </summary>
        /// <param name="isExistAcctCtrlUE">是否存在AcctCtlUE</param>
        public static string GetUEMasterDBConnectionStr(out bool isExistAcctCtrlUE)
        {
            isExistAcctCtrlUE = false;
            string connStr = "";            //账套信息中连接字符串
            if (m_AcctInforTable == null)
            {
                FillAcctsTable();
            }

            // Stops at the first ledger whose server has AcctCtlUE and returns that server's
            // master connection string. If none has it, the flag stays false and the master string
            // of the last ledger tried is returned; with no ledgers the result is "".
            if (m_AcctInforTable != null && m_AcctInforTable.Rows.Count > 0)
            {
                foreach (DataRow dr in m_AcctInforTable.Rows)
                {
                    connStr = dr["FConnectString"] is DBNull ? "" : dr["FConnectString"].ToString().Replace("Provider=SQLOLEDB.1;", "");
                    connStr = GetValidCnnStr(connStr, "master");    //连接字符串转变成连接Master库的字符串
                    if (IsExistAcctCtlUE(connStr))
                    {
                        isExistAcctCtrlUE = true;
                        break;
                    }
                }
            }
            return connStr;
        }

        /// <summary>
        /// 是否存在AcctCtlUE
        /// </summary>
        /// <param name="sqlCnnStr"></param>
        /// <returns></returns>
        private static bool IsExistAcctCtlUE(string sqlCnnStr)
        {
            try
            {
                SQLDBHelper dbHelper = new SQLDBHelper(sqlCnnStr);
                string strSQL = "select 1 from master..sysdatabases where name='AcctCtlUE'";
                DataTable dt = dbHelper.QueryToDataTable(strSQL);
                if (dt != null && dt.Rows.Count > 0)
                {
                    return true;
                }
                return false;
            }
            catch
            {
                // Any error, such as an unreachable server, counts as not found, so the caller
                // moves on to the next ledger.
                return false;
            }
        }

        /// <summary>
        /// 由输入sql连接字符串获取到一个合法的，以sqlDbName为数据库的链接字符串
        /// </summary>
        /// <param name="sqlCnnStr">sql server 链接字符串</param>
        /// <param name="dbName">数据库名</param>
        /// <returns>以sqlDbName为数据库的链接字符串</returns>
        private static string GetValidCnnStr(string sqlCnnStr, string dbName)
        {
            // Parses the string and replaces only Initial Catalog; for example "Data
            // Source=srv;Initial Catalog=Acct1;User ID=u" comes back with Initial Catalog=master.
            // A malformed string makes the builder throw.
            SqlConnectionStringBuilder sqlCnn = new SqlConnectionStringBuilder(sqlCnnStr);
            sqlCnn.InitialCatalog = dbName;
            return sqlCnn.ToString();
        }

        /// <summary>
        /// 获取账套表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetAcctInforTable()
        {
            if (m_AcctInforTable == null)
            {
                FillAcctsTable();
            }
            // Returns the cached instance itself, so any change a caller makes is seen by every
            // later reader.
            return m_AcctInforTable;
        }

        /// <summary>
        /// 获取账套表
        /// </summary>
        /// <returns></returns>
        public static List<UEAcctItemEntity> GetAcctInforList()
        {
            List<UEAcctItemEntity> listAcctInfor = new List<UEAcctItemEntity>();
            if (m_AcctInforTable == null)
            {
                FillAcctsTable();
            }

            // FillAcctsTable either leaves the table non-null or throws. An empty table gives an
            // empty list.
            foreach (DataRow drItem in m_AcctInforTable.Rows)
            {
                // New entity objects are built on each call from the cached rows.
                listAcctInfor.Add(InitiaAccountItem(drItem));
            }
            return listAcctInfor;
        }

        /// <summary>
        /// 初始化账套选择项（根据DataRow）
        /// </summary>
        /// <param name="rowItem">账套配置DataRow</param>
        /// <returns></returns>
        private static UEAcctItemEntity InitiaAccountItem(DataRow rowItem)
        {
            UEAcctItemEntity acctItem = new UEAcctItemEntity();
            // A DBNull becomes "0" for FAcctID and FDBType and "" for the text columns;
            // AcctSysUser and AcctSysPwd are always blank.
            acctItem.AcctID = rowItem["FAcctID"] is DBNull ? "0" : rowItem["FAcctID"].ToString();
            acctItem.AcctName = rowItem["FAcctName"] is DBNull ? "" : rowItem["FAcctName"].ToString();
            acctItem.AcctDBName = rowItem["FDBName"] is DBNull ? "" : rowItem["FDBName"].ToString();
            acctItem.AcctDBType = rowItem["FDBType"] is DBNull ? "0" : rowItem["FDBType"].ToString();
            acctItem.AcctNumber = rowItem["FAcctNumber"] is DBNull ? "" : rowItem["FAcctNumber"].ToString();
            acctItem.AcctSysPwd = "";
            acctItem.AcctSysUser = "";
            acctItem.AcctServer = rowItem["FServer"] is DBNull ? "" : rowItem["FServer"].ToString();
            //连接字符串
            acctItem.AcctConnectString = rowItem["FConnectString"] is DBNull ? "" : rowItem["FConnectString"].ToString().Replace("Provider=SQLOLEDB.1;", "");
            return acctItem;
        }
    }
}
