/*
 * Provides database access through provider-neutral ADO.NET. Each call opens its own connection
 * using the ProjectSum connection string and creates it with a factory chosen by that entry's
 * provider name, then closes it again. Queries go through the parameterised Retrieve, which fills
 * a DataTable; getValue and both Login_Check overloads build on it. OpDb runs a list of statements
 * inside one transaction. Errors raised while connecting or running SQL are caught and returned as
 * a negative code, with the message in an out string.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.Data.Common;

namespace DBAccess
{
    /// <summary>
    /// 综合数据库访问类：连接串为 Web.config 中的 ProjectSum，数据库驱动由其 providerName 指定
    /// </summary>
    public class SqlAccess
    {
        /// <summary>
        /// Read once per process because it is static. If the ProjectSum entry is absent, setting
        /// is null, so creating any SqlAccess fails when the factory field below is initialised.
        /// </summary>
        private static readonly ConnectionStringSettings setting = ConfigurationManager.ConnectionStrings["ProjectSum"];
        /// <summary>
        /// Resolved per instance. The same factory supplies both the connection and the data
        /// adapter, so both always belong to one provider.
        /// </summary>
        private readonly DbProviderFactory factory = DbProviderFactories.GetFactory(setting.ProviderName);

        /// <summary>
        /// Returns a connection that is already open. Callers own it and wrap it in using, which
        /// closes it.
        /// </summary>
        private DbConnection Open()
        {
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = setting.ConnectionString;
            conn.Open();
            return conn;
        }

        // 查询，返回行数；0为无记录；小于0为出错，strErr为错误信息。dt不为null，无记录时也带列
        public int Retrieve(string strSql, out DataTable dt, out string strErr)
        {
            return Retrieve(strSql, null, out dt, out strErr);
        }

        // 带参数（@p0,@p1...）的查询或执行
        internal int Retrieve(string strSql, object[] values, out DataTable dt, out string strErr)
        {
            // Both out values are assigned before the try, so the caller gets a table object and a
            // message string even when opening or filling fails.
            dt = new DataTable();
            strErr = "";
            try
            {
                using (DbConnection conn = Open())
                {
                    DbCommand cmd = conn.CreateCommand();
                    cmd.CommandText = strSql;
                    AddParameters(cmd, values);
                    DbDataAdapter da = factory.CreateDataAdapter();
                    da.SelectCommand = cmd;
                    // Fill leaves the already open connection open, and the using block closes it.
                    // Fill adds the result's columns even when no rows come back, which is what
                    // gives an empty result its columns.
                    da.Fill(dt);
                }
                // An insert or update run through here yields no rows, so the result is 0.
                // ToolKit.OpRec relies on this and treats anything not negative as success.
                return dt.Rows.Count;
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
                return -1;
            }
        }

        private static void AddParameters(DbCommand cmd, object[] values)
        {
            for (int i = 0; values != null && i < values.Length; i++)
            {
                DbParameter p = cmd.CreateParameter();
                p.ParameterName = "@p" + i;
                p.Value = values[i] ?? DBNull.Value;
                cmd.Parameters.Add(p);
            }
        }

        // 在一个事务中执行全部语句；成功返回执行的语句数（至少为1），出错则回滚并返回-1
        // 带参数的语句以 object[] { 语句, object[] 参数值(@p0,@p1...) } 放入
        public int OpDb(ArrayList alSql, out string strErr)
        {
            strErr = "";
            try
            {
                using (DbConnection conn = Open())
                using (DbTransaction tran = conn.BeginTransaction())
                {
                    foreach (object sql in alSql)
                    {
                        // An entry is either a plain SQL string or a { sql, object[] values }
                        // pair. A plain string is wrapped as { sql, null }, so both shapes go
                        // through the same steps and get no parameters.
                        object[] item = sql as object[] ?? new object[] { sql, null };
                        DbCommand cmd = conn.CreateCommand();
                        // Every command must be enlisted in the open transaction. Providers such
                        // as SqlClient reject a command issued on a connection that has a pending
                        // transaction but no transaction set on the command.
                        cmd.Transaction = tran;
                        cmd.CommandText = (string)item[0];
                        AddParameters(cmd, (object[])item[1]);
                        cmd.ExecuteNonQuery();
                    }
                    // Commit happens only after every statement has run. If one throws, the using
                    // block disposes the uncommitted transaction, which rolls back all earlier
                    // statements.
                    tran.Commit();
                }
                // An empty list still commits an empty transaction and reports 1. Otherwise the
                // result is the statement count, so three statements give 3.
                return Math.Max(alSql.Count, 1);
            }
            catch (Exception ex)
            {
                strErr = ex.Message;
                return -1;
            }
        }

        // 取第一行第一列：返回1，strValue为其值；无记录或为NULL返回0；出错返回-1，strValue为错误信息
        public int getValue(string strSql, out string strValue)
        {
            DataTable dt;
            // strValue receives Retrieve's error text directly, so on failure it already holds the
            // message when the negative code is returned.
            int n = Retrieve(strSql, out dt, out strValue);
            if (n < 0)
            {
                return n;
            }
            // Only the first cell of the first row is read. A NULL there is treated the same as no
            // rows.
            if (n == 0 || dt.Rows[0][0] == DBNull.Value)
            {
                strValue = "";
                return 0;
            }
            // ToString formats numbers and dates with the current culture.
            strValue = dt.Rows[0][0].ToString();
            return 1;
        }

        // 登录验证，密码以'*'加明文存放；strTrack、strMail为Y时记录登录信息、发送登录邮件
        public int Login_Check(string strId, string strPasswd, out string strIdGroup, out string strAuthLevel, out string strName, out string strTrack, out string strMail, out string strErr)
        {
            // The out values stay null on every failure path; only a successful login fills them.
            strIdGroup = strAuthLevel = strName = strTrack = strMail = null;
            DataTable dt;
            // The Id is passed as @p0. If several rows share an Id, only the first row returned is
            // checked.
            int n = Retrieve("select IdGroup,AuthLevel,Name,Track,Mail,Password from Signon where Id=@p0", new object[] { strId }, out dt, out strErr);
            if (n < 0)
            {
                return n;
            }
            // The result codes are -1 for a database error, -2 for an unknown user, -3 for a wrong
            // password and 1 for success.
            if (n == 0)
            {
                strErr = "用户不存在";
                return -2;
            }
            DataRow dr = dt.Rows[0];
            // The comparison is exact and case-sensitive. For example, a stored '*abc' matches
            // strPasswd 'abc' but not 'ABC'.
            if (dr["Password"].ToString() != "*" + strPasswd)
            {
                strErr = "密码错误";
                return -3;
            }
            strIdGroup = dr["IdGroup"].ToString();
            strAuthLevel = dr["AuthLevel"].ToString();
            strName = dr["Name"].ToString();
            strTrack = dr["Track"].ToString();
            strMail = dr["Mail"].ToString();
            return 1;
        }

        /// <summary>
        /// Returns true only for result 1. All three failure codes collapse to false, and their
        /// messages are discarded.
        /// </summary>
        public bool Login_Check(string strId, string strPasswd)
        {
            string strIdGroup, strAuthLevel, strName, strTrack, strMail, strErr;
            return Login_Check(strId, strPasswd, out strIdGroup, out strAuthLevel, out strName, out strTrack, out strMail, out strErr) > 0;
        }
    }
}
