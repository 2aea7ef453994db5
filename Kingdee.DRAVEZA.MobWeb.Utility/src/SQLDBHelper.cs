using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace Kingdee.DRAVEZA.MobWeb.Utility
{
    /// <summary>
    /// SQL Server 数据访问帮助类
    /// </summary>
    public class SQLDBHelper
    {
        /// <summary>
        /// Lines that hold only GO (any letter case) end a batch of a script.
        /// </summary>
        private static readonly Regex m_GoLine = new Regex(@"^\s*GO\s*$", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        private string m_CnnStr;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="cnnStr">数据库连接字符串</param>
        public SQLDBHelper(string cnnStr)
        {
            m_CnnStr = cnnStr;
        }

        /// <summary>
        /// 执行查询，返回结果表
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="parameters">查询参数</param>
        /// <returns>结果表</returns>
        public DataTable QueryToDataTable(string sql, params SqlParameter[] parameters)
        {
            DataTable dt = new DataTable();
            using (SqlConnection cnn = new SqlConnection(m_CnnStr))
            {
                SqlDataAdapter adapter = new SqlDataAdapter(sql, cnn);
                adapter.SelectCommand.Parameters.AddRange(parameters);
                adapter.Fill(dt);
            }
            return dt;
        }

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="sql">SQL语句</param>
        /// <returns>影响的行数</returns>
        public int ExecuteSQL(string sql)
        {
            using (SqlConnection cnn = new SqlConnection(m_CnnStr))
            {
                cnn.Open();
                SqlCommand cmd = new SqlCommand(sql, cnn);
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行带GO的SQL脚本，逐批执行
        /// </summary>
        /// <param name="script">SQL脚本</param>
        public void ExecuteSqlWithGo(string script)
        {
            using (SqlConnection cnn = new SqlConnection(m_CnnStr))
            {
                cnn.Open();
                foreach (string batch in m_GoLine.Split(script))
                {
                    if (batch.Trim().Length == 0)
                    {
                        continue;
                    }
                    SqlCommand cmd = new SqlCommand(batch, cnn);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
