/*
 * Runs the install-time database initialization for a product Id, which is a built-in default
 * unless the first argument gives one, and logs the result.
 */
using System;
namespace Kingdee.DRAVEZA.MobWeb.CoverInstallInitia {
    class Program {
        static void Main(string[] args) {
            string productId = "S1S013S001";
            string baseDir = "";
            if (baseDir.Length == 0) {
                baseDir = AppDomain.CurrentDomain.BaseDirectory;
                // Drops the trailing separator, e.g. C:\App\ becomes C:\App, since later paths add
                // their own backslash.
                baseDir = baseDir.Substring(0, baseDir.Length - 1);
            }
            if (args.Length > 0) {
                productId = args[0];
                InstallInitia.WriteLog(baseDir, "产品Id:" + productId);
            }
            string errMsg = "";
            if (InstallInitia.InitiaInstallDBSet(baseDir, productId, out errMsg)) {
                InstallInitia.WriteLog(baseDir, "覆盖数据库完成！");
            } else {
                InstallInitia.WriteLog(baseDir, "覆盖数据库失败：" + errMsg);
            }
        }
    }
}
