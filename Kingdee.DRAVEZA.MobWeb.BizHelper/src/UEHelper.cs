/*
 * Reads the ledger list from a COM ledger manager into one process-wide DataTable, then builds SQL
 * Server connection strings and ledger entities from it. FillAcctsTable loads the table lazily,
 * and each public lookup calls it first whenever the table is still null, so callers need no setup
 * order. GetBizAcctCnnStr finds a ledger by database name. GetUEMasterDBConnectionStr walks the
 * ledger servers for one that hosts the AcctCtlUE database, and GetUEPublicConnectionStr points a
 * connection string at AcctCtlUE. Connection strings lose the OLE DB provider prefix before
 * SqlConnectionStringBuilder rewrites their catalog, and GetAcctInforList maps rows into
 * UEAcctItemEntity objects with defaults for null columns.
 */
#region Using directives

using ADODB;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Kingdee.DRAVEZA.MobWeb.Utility;
using LanvoVan;
using System.Data.SqlClient;

#endregion

namespace Kingdee.DRAVEZA.MobWeb.BizHelper
{
    public class UEHelper
    {
        #region 常量和类成员变量
        /// <summary>
        /// Created at type initialization from the CLSID of AcctMgrClass's GUID and shared by every
        /// caller in the process; its GetAccountList recordset is where all ledger rows here come
        /// from.
        /// </summary>
        public static AcctMgr ACCTMGR = (AcctMgr)Activator.CreateInstance(Type.GetTypeFromCLSID(typeof(AcctMgrClass).GUID));//账套管理器对象
        /// <summary>
        /// Null until a fill completes; nothing here resets or refreshes it afterwards, so ledger
        /// changes made later are not seen for the rest of the process.
        /// </summary>
        private static DataTable m_AcctInforTable;                  //账套信息集合（DataTable结构）
        #endregion

        #region 账套信息抽象为账套信息集合（DataTable），用于后续其他操作
        /// <summary>
        /// Fills the shared ledger table once per process, at the first call that succeeds, from
        /// the ledger manager's recordset. Errors are reported through errMsg instead of being
        /// thrown.
        /// </summary>
        public static void FillAcctsTable(out string errMsg)
        {
            errMsg = "";
            
            OleDbDataAdapter dataAdapter = new OleDbDataAdapter();
            Recordset rs = null;
            try
            {
                // The table is assigned only after the list is read, so a failed read leaves it
                // null and the next call tries the fill again.
                if (m_AcctInforTable == null)
                {
                    DataTable acctInforTable = new DataTable();
                    rs = ACCTMGR.GetAccountList();
                    // A null recordset still leaves an empty table, which is stored, so later
                    // calls do not retry the fill and every lookup finds nothing.
                    if (rs != null)
                        dataAdapter.Fill(acctInforTable, rs);
                    m_AcctInforTable = acctInforTable;
                }
            }
            catch (Exception e)
            {
                // The shared table keeps its previous value; each caller decides whether errMsg
                // becomes an exception or is passed on.
                errMsg = e.Message;
            }
            finally
            {
                // The recordset is closed even when filling throws, since its rows have already
                // been copied into the DataTable.
                if (rs != null)
                {
                    rs.Close();
                    rs = null;
                }

                if (dataAdapter != null)
                {
                    dataAdapter = null;
                }
            }
        }
        #endregion

        #region 根据账套数据库名称获取该账套数据库对应的连接字符串（ 不含主数据库）

        /// <summary>
        /// 根据账套数据库名称获取该账套数据库对应的连接字符串（ 不含主数据库）
        /// </summary>
        /// <param name="acctDBName">账套数据库名称</param>        
        /// <returns>账套数据库的连接字符串，未找到返回空字符串</returns>
        public static string GetBizAcctCnnStr(string acctDBName)
        {
            // An empty name returns at once, before the ledger table is loaded or read.
            if (acctDBName.Equals(string.Empty))
                return "";
            string cnnstr = "";
            string errMsg = "";
            if (m_AcctInforTable == null)
                FillAcctsTable(out errMsg);
            // If the fill failed, its error text is thrown to the caller.
            if (errMsg != "")
                throw new Exception(errMsg);
            foreach (DataRow datarow in m_AcctInforTable.Rows)
            {
                // FDBName is compared ignoring case under the current culture, and the first
                // matching row wins; its FConnectString (DBNull counts as empty) loses the exact
                // text "Provider=SQLOLEDB.1;", so "Provider=SQLOLEDB.1;Data Source=S;..." becomes
                // "Data Source=S;...". With no match the result stays empty.
                if (datarow["FDBName"].ToString().Equals(acctDBName, StringComparison.CurrentCultureIgnoreCase))
                {
                    //主要是检查出连接字符串是否为空
                    cnnstr = (datarow["FConnectString"] is DBNull ? "" : datarow["FConnectString"].ToString()).Replace("Provider=SQLOLEDB.1;", "");
                    break;
                }
            }
            return cnnstr;
        }
        #endregion

        #region 生成公共数据库的连接字符串
        /// <summary>
        /// 根据master数据库连接字符串生成AcctCtlUE连接字符
        /// </summary>
        /// <param name="masterCnn">master数据库连接字符串</param>
        /// <returns></returns>
        public static string GetUEPublicConnectionStr(string masterCnn)
        {
            string cnnStr = "";
            // A null master string yields an empty result instead of reaching the builder.
            if (masterCnn != null)
            {
                // Only the catalog is replaced; the server, login and other settings come from
                // masterCnn unchanged.
                cnnStr = GetValidCnnStr(masterCnn, "AcctCtlUE");
            }
            return cnnStr;
        }
        #endregion

        #region 根据账套管理中的账套数据库获取主数据库连接字符串
        /// <summary>
        /// 获取主数据库连接字符串
        /// </summary>
        /// <param name="isExistAcctCtrlUE">如果账套配置数据库中存在，则返回存在，否则返回不存在</param>
        /// <returns></returns>
        public static string GetUEMasterDBConnectionStr(out bool isExistAcctCtrlUE)
        {
            isExistAcctCtrlUE = false;
            string cnnStr = "";
            string errMsg = "";

            if (m_AcctInforTable == null)
                FillAcctsTable(out errMsg);
            if (errMsg != "")
                throw new Exception(errMsg);

            // An empty or missing table skips the loop, so the result is an empty string with the
            // flag false.
            if (m_AcctInforTable != null && m_AcctInforTable.Rows.Count > 0)
            {
                // Each row's server is probed in turn, and the loop stops at the first one that
                // hosts AcctCtlUE. If none does, the master string built from the last row is
                // still returned with the flag false, so callers must read the flag rather than
                // test the string.
                foreach (DataRow datarow in m_AcctInforTable.Rows)
                {
                    cnnStr = (datarow["FConnectString"] is DBNull ? "" : datarow["FConnectString"].ToString()).Replace("Provider=SQLOLEDB.1;", "");
                    //获取数据库master的连接字符
                    cnnStr = GetValidCnnStr(cnnStr, "master");

                    //判断服务器中是否存在“AcctCtlUE”的数据库
                    if (IsExistAcctCtlUE(cnnStr))
                    {
                        isExistAcctCtrlUE = true;
                        break;
                    }
                }
            }
            return cnnStr;
        }
        /// <summary>
        /// 判断是否存在AcctCtlUE数据库
        /// </summary>
        /// <param name="sqlCnnStr">master数据库的连接字符串</param>
        /// <returns></returns>
        private static bool IsExistAcctCtlUE(string sqlCnnStr)
        {
            // Any failure, such as a server that cannot be reached or refuses the login, counts as
            // not existing, so the row loop in GetUEMasterDBConnectionStr moves on to the next
            // ledger.
            try
            {
                SQLDBHelper sql = new SQLDBHelper(sqlCnnStr);
                // sysdatabases lists the databases on the server, so a single returned row means
                // AcctCtlUE is present.
                string query = "select 1 from master..sysdatabases where name='AcctCtlUE'";
                DataTable dt = sql.QueryToDataTable(query);
                if (dt == null || dt.Rows.Count <= 0)
                {
                    return false;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// 获取数据库dbName的完整连接字符串
        /// </summary>
        /// <param name="sqlCnnStr">没有InitialCatalog的连接字符串</param>
        /// <param name="dbName">需要连接的数据库名</param>
        /// <returns></returns>
        private static string GetValidCnnStr(string sqlCnnStr, string dbName)
        {
            // The builder parses the whole string and throws on keywords it does not know, such as
            // an OLE DB Provider entry, so callers strip that prefix first; an empty input gives
            // only the new catalog, e.g. dbName "master" yields "Initial Catalog=master".
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(sqlCnnStr);
            builder.InitialCatalog = dbName;
            return builder.ToString();
        }
        #endregion

        #region 返回账套列表信息
        /// <summary>
        ///  返回账套列表信息
        /// </summary>
        /// <returns>账套列表信息</returns>
        public static DataTable GetAcctInforTable(out string errMsg)
        {
            errMsg = "";
            if (m_AcctInforTable == null)
            {
                FillAcctsTable(out errMsg);
            }
            // Unlike the lookups above, a failed fill is not thrown here: the table comes back
            // null and errMsg carries the error text.
            return m_AcctInforTable;
        }
        #endregion 

        #region 抽象（账套列表信息）为一个账套对象集合，用于后续其他操作
        public static  List<UEAcctItemEntity> GetAcctInforList(out string errMsg)
        {
            errMsg = "";
            List<UEAcctItemEntity> AcctInforAcctItemList = new List<UEAcctItemEntity >();
            if (m_AcctInforTable == null)
            {
                FillAcctsTable(out errMsg);
            }
            // A failed fill leaves the table null, so an empty list is returned and errMsg holds
            // the reason.
            if (m_AcctInforTable == null)
                return AcctInforAcctItemList;
            foreach (DataRow rowItem in m_AcctInforTable.Rows)
            {
                AcctInforAcctItemList.Add(InitiaAccountItem(rowItem));
            }
            return AcctInforAcctItemList;
        }
        #endregion

        #region 照某行账套信息初始化某个账套对象
        /// <summary>
        /// Every named column must exist in the row, or the indexer throws. DBNull becomes "0" for
        /// the ID and database type and "" for the other columns read; user, password and
        /// connection string are always left empty and are never taken from the row.
        /// </summary>
        private static UEAcctItemEntity InitiaAccountItem(DataRow rowItem)
        {
            UEAcctItemEntity acctItem = new UEAcctItemEntity();
            //初始化账套对象
            acctItem.AcctID = rowItem["FAcctID"] is DBNull ? "0" : rowItem["FAcctID"].ToString();
            acctItem.AcctName = rowItem["FAcctName"] is DBNull ? "" : rowItem["FAcctName"].ToString();
            acctItem.AcctDBName = rowItem["FDBName"] is DBNull ? "" : rowItem["FDBName"].ToString();
            acctItem.AcctDBType = rowItem["FDBType"] is DBNull ? "0" : rowItem["FDBType"].ToString();
            acctItem.AcctNumber = rowItem["FAcctNumber"] is DBNull ? "" : rowItem["FAcctNumber"].ToString();
            acctItem.AcctSysPwd = "";
            acctItem.AcctSysUser = "";
            acctItem.AcctServer = rowItem["FServer"] is DBNull ? "" : rowItem["FServer"].ToString();
            acctItem.AcctConnectString = "";
            return acctItem;
        }
        #endregion


    }

    #region 账套对象类 UEAcctItem
    /// <summary>
    /// Holds one ledger row as strings; fields without an initializer start as null until their
    /// property is set.
    /// </summary>
    public class UEAcctItemEntity
    {
        string m_AcctID;     		//账套内码
        string m_AcctNumber;        //账套编码
        string m_AcctName;          //账套名称
        string m_AcctDBName;        //账套数据库名
        string m_AcctDBType = "";   //账套数据库类型
        string m_AcctConnectString = ""; //账套数据库连接字符串
        string m_AcctServer;        //账套服务器名称
        string m_AcctSysUser;       //账套标准SQL登录账号
        string m_AcctSysPwd;        //账套标准SQL登录密码
        
        public string AcctID
        {
            get => this.m_AcctID;
            set
            {
                this.m_AcctID = value;
            }
        }
        

        public string AcctNumber
        {
            get => this.m_AcctNumber;
            set
            {
                this.m_AcctNumber = value;
            }
        }
        

        public string AcctName
        {
            get => this.m_AcctName;
            set
            {
                this.m_AcctName = value;
            }
        }
        

        public string AcctDBName
        {
            get => this.m_AcctDBName;
            set
            {
                this.m_AcctDBName = value;
            }
        }

        public string AcctServer
        {
            get => this.m_AcctServer;
            set
            {
                this.m_AcctServer = value;
            }
        }

        public string AcctDBType
        {
            get => this.m_AcctDBType;
            set
            {
                this.m_AcctDBType = value;
            }
        }

        public string AcctConnectString
        {
            // The provider prefix is removed on each read, so the stored value stays exactly as it
            // was assigned.
            get { return m_AcctConnectString.Replace("Provider=SQLOLEDB.1;", ""); }
            set { this.m_AcctConnectString = value; }
        }

        public string AcctSysUser
        {
            get => this.m_AcctSysUser;
            set
            {
                this.m_AcctSysUser = value;
            }
        }

        public string AcctSysPwd
        {
            get => this.m_AcctSysPwd;
            set
            {
                this.m_AcctSysPwd = value;
            }
        }
    }
    #endregion
}
