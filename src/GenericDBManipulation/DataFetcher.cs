/*
 * Runs the page's query text against PostgreSQL over one connection that is kept open. Each public
 * method hands its command action to Run. Run opens the connection if needed, rewrites "Exec" text
 * into a function call, executes it and reports failure through the ref values instead of
 * throwing.
 */
using System;
using System.Data;
using System.Text.RegularExpressions;
using Npgsql;

namespace GenericDBManipulation
{
    /// <summary>
    /// Runs the page's SQL Server command text ("Exec name args") on PostgreSQL as "SELECT * FROM name(args)".
    /// The ref int is an error flag: 0 on success, 1 on failure with the message in the ref string.
    /// </summary>
    public class DataFetcher
    {
        private readonly string strConnectionString;
        /// <summary>
        /// Shared by all calls on this instance. It is opened lazily and stays open until a failure
        /// or CloseConnection.
        /// </summary>
        private NpgsqlConnection conn;

        public DataFetcher(string strConnectionString)
        {
            this.strConnectionString = strConnectionString;
        }

        public bool IsConnected
        {
            get { return conn != null && conn.State == ConnectionState.Open; }
        }

        public object ExecuteScalar(string strQuery, ref int nRecordCount, ref string strErrMsg)
        {
            object objResult = null;
            // The lambda captures objResult, so the scalar set inside Run is what gets returned.
            // It stays null on failure.
            Run(strQuery, ref nRecordCount, ref strErrMsg, cmd => objResult = cmd.ExecuteScalar());
            return objResult;
        }

        public DataSet ExecuteDataSet(string strQuery, ref int nRecordCount, ref string strErrMsg)
        {
            DataSet ds = new DataSet();
            // Fill adds one table per result set returned by the command.
            Run(strQuery, ref nRecordCount, ref strErrMsg, cmd => new NpgsqlDataAdapter(cmd).Fill(ds));
            return ds;
        }

        public DataTable ExecuteTable(string strQuery, ref int nRecordCount, ref string strErrMsg, int nTableIndex)
        {
            DataSet ds = ExecuteDataSet(strQuery, ref nRecordCount, ref strErrMsg);
            // An index past the last table, including every failed call, yields an empty table
            // instead of throwing.
            return ds.Tables.Count > nTableIndex ? ds.Tables[nTableIndex] : new DataTable();
        }

        public void ExecuteQuery(string strQuery, ref int nRecordCount, ref string strErrMsg)
        {
            Run(strQuery, ref nRecordCount, ref strErrMsg, cmd => cmd.ExecuteNonQuery());
        }

        public void CloseConnection()
        {
            if (conn != null)
            {
                conn.Close();
                conn = null;
            }
        }

        private void Run(string strQuery, ref int nRecordCount, ref string strErrMsg, Action<NpgsqlCommand> action)
        {
            try
            {
                if (!IsConnected)
                {
                    conn = new NpgsqlConnection(strConnectionString);
                    conn.Open();
                }
                using (NpgsqlCommand cmd = new NpgsqlCommand(ToPostgreSql(strQuery), conn))
                {
                    action(cmd);
                }
                // Set only on success; strErrMsg is left as the caller passed it.
                nRecordCount = 0;
            }
            catch (Exception ex)
            {
                // Closing and clearing the connection makes the next call open a fresh one.
                nRecordCount = 1;
                strErrMsg = ex.Message;
                CloseConnection();
            }
        }

        // PostgreSQL's text holds no NUL character (SQL Server's does): an unset char flag goes as ''.
        private static string ToPostgreSql(string strQuery)
        {
            // "Exec stp_X 'a', 1" becomes "SELECT * FROM stp_X('a', 1)". The arguments are copied
            // as written. Text that does not start with exec or execute is run unchanged. Removing
            // NULs first turns "'\0'" into "''".
            Match m = Regex.Match(strQuery.Replace("\0", ""), @"^\s*exec(?:ute)?\s+([\w.]+)\s*(.*?)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return m.Success ? "SELECT * FROM " + m.Groups[1].Value + "(" + m.Groups[2].Value + ")" : strQuery;
        }
    }
}
