using System;
using System.IO;

namespace Kingdee.DRAVEZA.MobWeb.Utility
{
    /// <summary>
    /// Web API 公共方法
    /// </summary>
    public static class WebAPICommon
    {
        /// <summary>
        /// 程序所在目录（不带结尾的路径分隔符）
        /// </summary>
        public static readonly string SYS_PATH = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        /// <summary>
        /// 判断文件是否存在
        /// </summary>
        /// <param name="path">文件路径</param>
        public static bool IsFileExist(string path)
        {
            return File.Exists(path);
        }
    }
}
