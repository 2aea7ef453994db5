/*
 * Initializes a product's database at install time: it reads the SQL script from the SQL folder
 * under the base directory and puts the product Id into it. It then picks a connection string by
 * product Id and runs the script. Failures come back as false plus an error message, not as
 * exceptions. For one product Id, the connection string is resolved once and then kept in a text
 * file beside the program.
 */
using Kingdee.DRAVEZA.MobWeb.BizHelper;
using Kingdee.DRAVEZA.MobWeb.Utility;
using System;

namespace Kingdee.DRAVEZA.MobWeb.CoverInstallInitia {
    public class InstallInitia {
        /// <summary>
        /// 安装时，初始化数据库文件
        /// 文件及内容不能随便更改
        /// </summary>
        private const string CoverInstallInitiaDB_FILENAME = "WebAPI_InitiaDBData.sql";
        /// <summary>
        /// 安装时初始化数据库日志文件
        /// </summary>
        public const string LOG_INSTALL_FILENAME = "Log_CoverInstallInitia.txt";

        /// <summary>
        /// 友商网公共数据库链接字符串文件名
        /// </summary>
        private const string UE_PUBLICDB_CONNSTRING_FILE_NAME = "UE_puldbcnnstring.txt";

        /// <summary>
        /// 安装时，初始化组件数据库
        /// </summary>
        public static bool InitiaInstallDBSet(string baseDir, string productId, out string errMsg) {
            errMsg = "";

            // A missing product Id stops here, before any file is read, because both the script
            // text and the chosen connection depend on it.
            if (String.IsNullOrEmpty(productId) || productId.Length == 0) {
                errMsg = "产品Id为空，安装时初始化数据库失败！";
                return false;
            }

            // baseDir is expected without a trailing backslash, e.g. C:\App gives
            // C:\App\SQL\WebAPI_InitiaDBData.sql.
            string sqlDir = baseDir + @"\SQL\";
            String filePath = sqlDir + InstallInitia.CoverInstallInitiaDB_FILENAME;

            if (!WebAPICommon.IsFileExist(filePath)) {
                errMsg = "安装时初始化数据库的文件不存在";
                return false;
            }
            try {
                string initiaSql = FileOperatorDAL.ReadTxtFile(filePath);
                // The script is a composite format string: each {0} becomes the product Id with
                // single quotes doubled, so A'B is written as A''B inside a SQL literal. Any other
                // braces in the file must be doubled, or Format throws and the catch below reports
                // it.
                initiaSql = String.Format(initiaSql, productId.Replace("'", "''"));
                return InitiaDBSet(productId, baseDir, initiaSql, out errMsg);
            } catch (Exception e) {
                errMsg = "安装时初始化数据库结构失败：" + e.Message;
                return false;
            }
        }

        /// <summary>
        /// 获取组件所属数据库链接字符串
        /// </summary>
        public static string GetPublicDBCnnString(string productID, string baseDir) {
            // Matching ignores case through ToUpper, and Ids not listed fall back to the AcctCtl
            // catalog on the local default instance with Windows authentication.
            switch (productID.ToUpper()) {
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
                    // Only this Id uses baseDir, because its connection string is resolved at run
                    // time instead of being fixed.
                    return GetUEPublicDBCnnString(baseDir);
                case "S1S013S001":
                    return "Initial Catalog=AcctOEM;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
                default:
                    return "Initial Catalog=AcctCtl;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
            }
        }

        /// <summary>
        /// 获取友商网公共数据库链接字符串
        /// </summary>
        private static string GetUEPublicDBCnnString(string baseDir) {
            string publicDBCnnString = "";
            // If the cache file exists, its text is used as the connection string. Otherwise the
            // string is derived from the master connection through UEHelper and saved, so later
            // runs skip that lookup.
            if (WebAPICommon.IsFileExist(baseDir + "\\" + UE_PUBLICDB_CONNSTRING_FILE_NAME)) {
                publicDBCnnString = FileOperatorDAL.ReadTxtFile(WebAPICommon.SYS_PATH + "\\" + UE_PUBLICDB_CONNSTRING_FILE_NAME);
            }
            else {
                bool resolvedFlag = false;
                string ueMasterDBConnectionStr = UEHelper.GetUEMasterDBConnectionStr(out resolvedFlag);
                publicDBCnnString = UEHelper.GetUEPublicConnectionStr(ueMasterDBConnectionStr);
                FileOperatorDAL.WriteTxtFile(baseDir + "\\" + UE_PUBLICDB_CONNSTRING_FILE_NAME, publicDBCnnString);
            }
            return publicDBCnnString;
        }

        /// <summary>
        /// 自动初始化组件数据库
        /// </summary>
        private static bool InitiaDBSet(string productId, string baseDir, string initiaSql,
            out string errMsg) {
            errMsg = "";

            // Errors from resolving the connection string or running the script both end as errMsg
            // and false.
            try {
                //初始化组件数据库先，整个执行
                SQLDBHelper dbHelper = new SQLDBHelper(
                    GetPublicDBCnnString(productId, baseDir)
                    );
                dbHelper.ExecuteSqlWithGo(initiaSql);
                return true;
            } catch (Exception ex) {
                errMsg = ex.Message;
                return false;
            }
        }

        #region 日志
        /// <summary>
        /// 在根目录下保存安装初始化日志
        /// </summary>
        public static void WriteLog(string baseDir, string errMsg) {
            // Passing true to WriteFile adds each entry to the log as a line of its own.
            FileOperatorDAL.WriteFile(baseDir + @"\" + LOG_INSTALL_FILENAME, errMsg + Environment.NewLine, true);
        }
        #endregion
    }
}
