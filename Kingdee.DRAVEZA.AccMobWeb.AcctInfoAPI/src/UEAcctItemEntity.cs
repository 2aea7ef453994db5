/*
 * Holds one UE account set's identity and database connection details as plain get/set properties
 * over private fields. Only AcctConnectString changes a value on read: its getter strips the
 * "Provider=SQLOLEDB.1;" clause from the stored string. The setter stores the value as given.
 */
using System;

namespace Kingdee.DRAVEZA.AccMobWeb.AcctInfoAPI
{
    /// <summary>
    /// UE账套信息
    /// </summary>
    public class UEAcctItemEntity
    {
        private string m_AcctID;
        private string m_AcctNumber;
        private string m_AcctName;
        /// <summary>
        /// Starts as an empty string, while the other fields start as null until set.
        /// </summary>
        private string m_AcctDBType = "";
        private string m_AcctDBName;
        private string m_AcctServer;
        /// <summary>
        /// Starts as an empty string so the getter's Replace call works before any value is
        /// assigned; assigning null makes that getter throw.
        /// </summary>
        private string m_AcctConnectString = "";
        private string m_AcctSysUser;
        private string m_AcctSysPwd;


        /// <summary>
        /// 账套ID
        /// </summary>
        public string AcctID
        {
            get { return m_AcctID; }
            set { m_AcctID = value; }
        }

        /// <summary>
        /// 账套编码
        /// </summary>
        public string AcctNumber
        {
            get { return m_AcctNumber; }
            set { m_AcctNumber = value; }
        }

        /// <summary>
        /// 账套名称
        /// </summary>
        public string AcctName
        {
            get { return m_AcctName; }
            set { m_AcctName = value; }
        }

        /// <summary>
        /// 账套数据库名称
        /// </summary>
        public string AcctDBName
        {
            get { return m_AcctDBName; }
            set { m_AcctDBName = value; }
        }

        /// <summary>
        /// 账套数据库地址
        /// </summary>
        public string AcctServer
        {
            get { return m_AcctServer; }
            set { m_AcctServer = value; }
        }

        /// <summary>
        /// 账套数据库类型
        /// </summary>
        public string AcctDBType
        {
            get { return m_AcctDBType; }
            set { m_AcctDBType = value; }
        }

        /// <summary>
        /// 账套连接字符串
        /// </summary>
        public string AcctConnectString
        {
            // Removes every exact-case occurrence of the provider clause, e.g.
            // "Provider=SQLOLEDB.1;Data Source=s;Initial Catalog=d" is read back as "Data
            // Source=s;Initial Catalog=d". A clause in a different case is kept.
            get { return m_AcctConnectString.Replace("Provider=SQLOLEDB.1;",""); }
            set { m_AcctConnectString = value; }
        }

        /// <summary>
        /// 账套连接用户名
        /// </summary>
        public string AcctSysUser
        {
            get { return m_AcctSysUser; }
            set { m_AcctSysUser = value; }
        }

        /// <summary>
        /// 账套连接用户密码
        /// </summary>
        public string AcctSysPwd
        {
            get { return m_AcctSysPwd; }
            set { m_AcctSysPwd = value; }
        }
    }
}
