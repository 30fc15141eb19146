// Stand-in for Microsoft.Practices.EnterpriseLibrary.Data (the package is not served here, and its parameter
// discovery is SQL Server's): calls the PostgreSQL function of the procedure's name with the values given.
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using Npgsql;
using NpgsqlTypes;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class Database
    {
        private readonly string strConnectionString;

        public Database(string strConnectionString)
        {
            this.strConnectionString = strConnectionString;
        }

        public DataSet ExecuteDataSet(string strProcedureName, params object[] arrValues)
        {
            DataSet ds = new DataSet();
            using (NpgsqlConnection conn = new NpgsqlConnection(strConnectionString))
            using (NpgsqlCommand cmd = CreateCommand(conn, strProcedureName, arrValues))
            using (NpgsqlDataAdapter da = new NpgsqlDataAdapter(cmd))
            {
                da.Fill(ds);
            }
            return ds;
        }

        public object ExecuteScalar(string strProcedureName, params object[] arrValues)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(strConnectionString))
            using (NpgsqlCommand cmd = CreateCommand(conn, strProcedureName, arrValues))
            {
                conn.Open();
                return cmd.ExecuteScalar();
            }
        }

        public DbConnection CreateConnection()
        {
            return new NpgsqlConnection(strConnectionString);
        }

        public object ExecuteScalar(DbTransaction transaction, string strProcedureName, params object[] arrValues)
        {
            using (NpgsqlCommand cmd = CreateCommand((NpgsqlConnection)transaction.Connection, strProcedureName, arrValues))
            {
                cmd.Transaction = (NpgsqlTransaction)transaction;
                return cmd.ExecuteScalar();
            }
        }

        // Values go as untyped text, so that PostgreSQL casts each to the type the function declares.
        private static NpgsqlCommand CreateCommand(NpgsqlConnection conn, string strProcedureName, object[] arrValues)
        {
            NpgsqlCommand cmd = new NpgsqlCommand("SELECT * FROM " + strProcedureName + "(" + string.Join(", ", arrValues.Select((v, i) => "@p" + i)) + ")", conn);
            for (int i = 0; i < arrValues.Length; i++)
            {
                object objValue = arrValues[i] == null ? (object)DBNull.Value : Convert.ToString(arrValues[i], CultureInfo.InvariantCulture);
                cmd.Parameters.Add(new NpgsqlParameter("p" + i, NpgsqlDbType.Unknown) { Value = objValue });
            }
            return cmd;
        }
    }

    public static class DatabaseFactory
    {
        public static Database CreateDatabase(string strConnectionString, bool bIsConnectionString)
        {
            return new Database(strConnectionString);
        }
    }
}
