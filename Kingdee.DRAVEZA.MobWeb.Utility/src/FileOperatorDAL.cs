using System.IO;
using System.Text;

namespace Kingdee.DRAVEZA.MobWeb.Utility
{
    /// <summary>
    /// 文本文件读写
    /// </summary>
    public static class FileOperatorDAL
    {
        /// <summary>
        /// 读取文本文件的全部内容
        /// </summary>
        /// <param name="path">文件路径</param>
        public static string ReadTxtFile(string path)
        {
            return File.ReadAllText(path, Encoding.UTF8);
        }

        /// <summary>
        /// 写文本文件（覆盖原内容）
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="text">内容</param>
        public static void WriteTxtFile(string path, string text)
        {
            WriteFile(path, text, false);
        }

        /// <summary>
        /// 写文件
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="text">内容</param>
        /// <param name="append">true 追加，false 覆盖</param>
        public static void WriteFile(string path, string text, bool append)
        {
            using (StreamWriter writer = new StreamWriter(path, append, Encoding.UTF8))
            {
                writer.Write(text);
            }
        }
    }
}
