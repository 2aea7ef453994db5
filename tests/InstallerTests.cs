/*
 * Runs the installer executable and its InitiaInstallDBSet method against real databases, checking
 * the log it writes, that a rerun keeps existing binding rows, and the error messages for a
 * missing script and an empty product ID.
 */
using System;
using System.IO;
using Kingdee.DRAVEZA.MobWeb.CoverInstallInitia;
using Xunit;

namespace Tests
{
    public class InstallerTests
    {
        [Fact]
        public void CoverInstallCreatesTheTableAndCanRunAgain()
        {
            Database.Create("AcctCtl");
            // Dropping the table first makes the installer create it.
            Database.Exec(Database.AcctCtl, "DROP TABLE IF EXISTS t_op_OpenUser");
            Assert.Equal("产品Id:S1S006S001" + Environment.NewLine + "覆盖数据库完成！" + Environment.NewLine, Database.RunInstaller("S1S006S001"));
            // A row inserted between the two runs must survive the second run, which shows the
            // installer leaves existing data in place.
            Database.Exec(Database.AcctCtl, "INSERT INTO t_op_OpenUser(FOpenID, FAcctID, FUserID, FUserName, FIsDefault) VALUES (@p0, 1, 16, @p1, 1)", "kept", "manager");
            Assert.Equal("产品Id:S1S006S001" + Environment.NewLine + "覆盖数据库完成！" + Environment.NewLine, Database.RunInstaller("S1S006S001"));
            Assert.Equal(1, Database.Query(Database.AcctCtl, "SELECT FID FROM t_op_OpenUser WHERE FOpenID = 'kept'").Rows.Count);
        }

        [Fact]
        public void WithoutArgumentTheOemProductIsInstalled()
        {
            Database.Create("AcctOEM");
            Database.Exec(Database.AcctOEM, "DROP TABLE IF EXISTS t_op_OpenUser");
            // With no argument the log has only the completion line, without the product line, and
            // the table appears in AcctOEM, empty.
            Assert.Equal("覆盖数据库完成！" + Environment.NewLine, Database.RunInstaller(""));
            Assert.Equal(0, Database.Query(Database.AcctOEM, "SELECT FID FROM t_op_OpenUser").Rows.Count);
        }

        [Fact]
        public void MissingScriptAndEmptyProductIdFail()
        {
            string errMsg;
            // A fresh empty directory under the temp path, so no script is found there.
            string emptyDir = Path.Combine(Path.GetTempPath(), "NoScript" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(emptyDir);
            Assert.False(InstallInitia.InitiaInstallDBSet(emptyDir, "S1S006S001", out errMsg));
            Assert.Equal("安装时初始化数据库的文件不存在", errMsg);
            // The directory is passed without a trailing separator, and the assertion expects the
            // empty-product-ID message rather than the missing-script one.
            Assert.False(InstallInitia.InitiaInstallDBSet(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'), "", out errMsg));
            Assert.Equal("产品Id为空，安装时初始化数据库失败！", errMsg);
        }
    }
}
