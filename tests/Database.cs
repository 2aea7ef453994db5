/*
 * Sets up and inspects the SQL Server databases used by the API and installer tests. Prepare,
 * called before each API test, does the slow setup once per process. It creates three public
 * databases and three ledger databases, runs the installer to make the binding table in each
 * public database, and fills the ledger lists and user tables. On every call it empties the
 * binding tables. Exec and Query bind values to @p0, @p1 … by position, and RunInstaller runs the
 * installer under mono and returns its log.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using Kingdee.DRAVEZA.AccMobWeb.AcctInfoAPI;
using Kingdee.DRAVEZA.MobWeb.Utility;

namespace Tests
{
    /// <summary>
    /// Test data on the SQL Server stand-in (stubs/start.sh), through the code's own connection
    /// strings: the public database of each product and three ledger databases.
    /// </summary>
    public static class Database
    {
        /// <summary>
        /// Data Source "." with integrated security; Exec and Query open a new connection from
        /// these strings on each call.
        /// </summary>
        public const string AcctCtl = "Initial Catalog=AcctCtl;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
        public const string AcctCommerce = "Initial Catalog=AcctCommerce;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";
        public const string AcctOEM = "Initial Catalog=AcctOEM;Data Source=.;Integrated Security=SSPI;Persist Security Info=False;";

        /// <summary>
        /// Makes the stored form of a password as the ledger's t_user keeps it.
        /// </summary>
        private class SidMaker : BaseAcctInfoData
        {
            /// <summary>
            /// Make only calls GetSID, so the passwords written to t_user have the same stored form
            /// the API compares against.
            /// </summary>
            public SidMaker() : base("") { }
            public string Make(string password) { return (string)GetSID(password); }
        }

        public static string Sid(string password)
        {
            // Prepare uses this to store the manager passwords in the ledgers.
            return new SidMaker().Make(password);
        }

        /// <summary>
        /// Runs SQL with @p0, @p1 ... bound to values.
        /// </summary>
        public static void Exec(string cnnStr, string sql, params object[] values)
        {
            using (SqlConnection cnn = new SqlConnection(cnnStr))
            {
                cnn.Open();
                SqlCommand cmd = new SqlCommand(sql, cnn);
                for (int i = 0; i < values.Length; i++)
                {
                    // A null value is sent as DBNull.Value, because ADO.NET does not send a
                    // parameter whose value is null as SQL NULL.
                    cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                }
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns all rows as a DataTable; unlike Exec, it does not convert null values. The
        /// adapter opens and closes the connection itself.
        /// </summary>
        public static DataTable Query(string cnnStr, string sql, params object[] values)
        {
            DataTable dt = new DataTable();
            using (SqlConnection cnn = new SqlConnection(cnnStr))
            {
                SqlDataAdapter adapter = new SqlDataAdapter(sql, cnn);
                for (int i = 0; i < values.Length; i++)
                {
                    adapter.SelectCommand.Parameters.AddWithValue("@p" + i, values[i]);
                }
                adapter.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// Uses localhost and the bare database name, the same name stored in the FDBName column of
        /// t_ad_kdAccount_gl.
        /// </summary>
        public static string Ledger(string name)
        {
            return "Integrated Security=SSPI;Data Source=localhost;Initial Catalog=" + name;
        }

        /// <summary>
        /// Makes the database on the stand-in unless it exists.
        /// </summary>
        public static void Create(string name)
        {
            string master = "Initial Catalog=master;Data Source=.;Integrated Security=SSPI;";
            // Checks master..sysdatabases first, so a second call with the same name does nothing.
            if (Query(master, "SELECT name FROM master..sysdatabases WHERE name = @p0", name).Rows.Count == 0)
            {
                // The name goes into the statement text because CREATE DATABASE takes no
                // parameters.
                new SQLDBHelper(master).ExecuteSQL("CREATE DATABASE " + name);
            }
        }

        /// <summary>
        /// Runs the installer as a user does and returns what it logged.
        /// </summary>
        public static string RunInstaller(string arguments)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string log = Path.Combine(dir, "Log_CoverInstallInitia.txt");
            // Deleting the old log first means the returned text comes from this run alone;
            // File.Delete does nothing if the file is missing.
            File.Delete(log);
            // The exe path is quoted so a directory with spaces stays one argument. The arguments
            // are appended as given, so an empty string runs the installer with no product ID.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "CoverInstallInitia.exe") + "\" " + arguments) { UseShellExecute = false };
            using (Process installer = Process.Start(start))
            {
                // Waits for exit so the log is complete before it is read.
                installer.WaitForExit();
            }
            return File.ReadAllText(log);
        }

        /// <summary>
        /// Static, so setup runs once per test process; parallel test runs are turned off for the
        /// assembly, so Prepare never runs twice at once.
        /// </summary>
        private static bool m_Ready;

        /// <summary>
        /// Public databases with the web API's table (made by the installer) and a ledger list;
        /// ledgers with users. Binding rows are cleared on every call.
        /// </summary>
        public static void Prepare()
        {
            if (!m_Ready)
            {
                foreach (string name in new[] { "AcctCtl", "AcctCommerce", "AcctOEM", "LedgerA", "LedgerB", "LedgerC" })
                {
                    Create(name);
                }
                // Each installer run creates t_op_OpenUser in the public database for that product
                // ID.
                RunInstaller("S1S006S001");
                RunInstaller("S1S003S001");
                RunInstaller("S1S013S001");
                foreach (string publicDB in new[] { AcctCtl, AcctCommerce, AcctOEM })
                {
                    Exec(publicDB, "DROP TABLE IF EXISTS t_ad_kdAccount_gl");
                    // Columns in order: ID, number, name, company, description, ledger database
                    // name, edition, industry type. insertLedger below fills them by position and
                    // leaves the description empty.
                    Exec(publicDB, "CREATE TABLE t_ad_kdAccount_gl (FAcctID int, FAcctNumber nvarchar(50), FAcctName nvarchar(80), FCompanyName nvarchar(80), FDescription nvarchar(255), FDBName nvarchar(128), FEdition int, FIndustryType int)");
                }
                string insertLedger = "INSERT INTO t_ad_kdAccount_gl VALUES (@p0, @p1, @p2, @p3, '', @p4, @p5, @p6)";
                // AcctCtl lists LedgerA and LedgerB, AcctOEM lists LedgerA alone, and AcctCommerce
                // lists LedgerA (edition 1, industry 0) and LedgerC (edition 4, industry 1).
                Exec(AcctCtl, insertLedger, 1, "A01", "账套A", "公司A", "LedgerA", 1, 0);
                Exec(AcctCtl, insertLedger, 2, "B01", "账套B", "公司B", "LedgerB", 1, 0);
                Exec(AcctOEM, insertLedger, 1, "A01", "账套A", "公司A", "LedgerA", 1, 0);
                Exec(AcctCommerce, insertLedger, 1, "A01", "商贸A", "公司A", "LedgerA", 1, 0);
                Exec(AcctCommerce, insertLedger, 3, "C01", "商贸C", "公司C", "LedgerC", 4, 1);
                foreach (string ledger in new[] { "LedgerA", "LedgerB", "LedgerC" })
                {
                    Exec(Ledger(ledger), "DROP TABLE IF EXISTS t_user");
                    Exec(Ledger(ledger), "CREATE TABLE t_user (FUserID int, FName nvarchar(80), FSID nvarchar(255))");
                }
                // manager is user 16 with "secret" in LedgerA, 17 with "other" in LedgerB and 19
                // with "secret" in LedgerC; guest is 18 in LedgerB and 20 in LedgerC, both with a
                // NULL stored password.
                Exec(Ledger("LedgerA"), "INSERT INTO t_user VALUES (16, @p0, @p1)", "manager", Sid("secret"));
                Exec(Ledger("LedgerB"), "INSERT INTO t_user VALUES (17, @p0, @p1)", "manager", Sid("other"));
                Exec(Ledger("LedgerB"), "INSERT INTO t_user VALUES (18, @p0, NULL)", "guest");
                Exec(Ledger("LedgerC"), "INSERT INTO t_user VALUES (19, @p0, @p1)", "manager", Sid("secret"));
                Exec(Ledger("LedgerC"), "INSERT INTO t_user VALUES (20, @p0, NULL)", "guest");
                m_Ready = true;
            }
            // Runs on every call, so bindings from one test never reach the next, while ledgers
            // and users persist.
            foreach (string publicDB in new[] { AcctCtl, AcctCommerce, AcctOEM })
            {
                Exec(publicDB, "DELETE FROM t_op_OpenUser");
            }
        }
    }
}
