/*
 * Runs parameterised SQL on the SQL Server database named by the static ConnectionString, which
 * must be set before the first call. Each public method opens its own connection, builds one
 * command through CreateCommand and disposes both before returning, so no connection outlives a
 * call.
 */
using System.Data;
using System.Data.SqlClient;

namespace DBHelperComm
{
    /// <summary>
    /// 数据库访问帮助类
    /// </summary>
    public static class GlobGetDBStr
    {
        /// <summary>
        /// 连接字符串，由调用程序启动时设置
        /// </summary>
        public static string ConnectionString;

        /// <summary>
        /// 执行查询，返回DataSet
        /// </summary>
        public static DataSet GetDataSet(string sql, SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = CreateCommand(sql, parameters, connection))
            {
                DataSet ds = new DataSet();
                // Fill opens the closed connection itself and closes it again, so no Open call is
                // needed here; each result set of the batch becomes one table of ds.
                new SqlDataAdapter(command).Fill(ds);
                return ds;
            }
        }

        /// <summary>
        /// 执行SQL语句，返回影响的行数
        /// </summary>
        public static int ExcuteSQL(string sql, SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = CreateCommand(sql, parameters, connection))
            {
                connection.Open();
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 执行SQL语句，返回第一行第一列；没有值时返回null
        /// </summary>
        public static object GetSingle(string sql, SqlParameter[] parameters)
        {
            using (SqlConnection connection = new SqlConnection(ConnectionString))
            using (SqlCommand command = CreateCommand(sql, parameters, connection))
            {
                connection.Open();
                object obj = command.ExecuteScalar();
                // A query that returns no rows and one whose first cell is SQL NULL both give
                // null.
                return obj == null || obj == System.DBNull.Value ? null : obj;
            }
        }

        private static SqlCommand CreateCommand(string sql, SqlParameter[] parameters, SqlConnection connection)
        {
            SqlCommand command = new SqlCommand(sql, connection);
            command.Parameters.AddRange(parameters);
            return command;
        }
    }
}
