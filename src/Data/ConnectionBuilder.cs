using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OracleClient;
using MySqlConnector;

namespace CYMEVEL.Data.Common
{
    /// <summary>
    /// Database providers named by their text in a database reference file.
    /// </summary>
    public enum DBProvider
    {
        Unknown,
        ODPT,
        ODPTRAW,
        MYSQL
    }

    public static class ConnectionBuilder
    {
        /// <summary>
        /// Creates a closed connection: MYSQL through MySqlConnector, ODPT and ODPTRAW through
        /// the framework's Oracle client, and anything else as an ODBC connect string.
        /// </summary>
        public static IDbConnection Build(DBProvider provider, String connectionString)
        {
            switch (provider)
            {
                case DBProvider.MYSQL:
                    return new MySqlConnection(connectionString);
                case DBProvider.ODPT:
                case DBProvider.ODPTRAW:
                    return new OracleConnection(connectionString);
                default:
                    return new OdbcConnection(connectionString);
            }
        }
    }

    public static class DbConnectionExtensions
    {
        /// <summary>
        /// Runs the query and returns its rows; a closed connection is opened and left open.
        /// </summary>
        /// <param name="reserved">Has no effect.</param>
        public static DataTable GetDataTable(this IDbConnection conn, String sql, bool reserved)
        {
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            DataTable table = new DataTable();
            using (IDbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                using (IDataReader reader = cmd.ExecuteReader())
                {
                    table.Load(reader);
                }
            }
            return table;
        }

        /// <summary>
        /// Lists the tables of the connection's own database (MySQL) or of all owners, or only
        /// those of the named schema, which goes in as a schema restriction.
        /// </summary>
        public static List<String> GetTableNames(this IDbConnection conn, bool isDefaultSchema, String schema)
        {
            if (conn.State != ConnectionState.Open)
            {
                conn.Open();
            }
            String owner = isDefaultSchema ? (conn is MySqlConnection ? conn.Database : null) : schema;
            // Oracle restricts by OWNER, TABLE_NAME; MySQL and ODBC by catalog, schema, name, type.
            String[] restrictions = conn is OracleConnection ? new String[] { owner, null } : new String[] { null, owner, null, null };
            List<String> names = new List<String>();
            foreach (DataRow row in ((DbConnection)conn).GetSchema("Tables", restrictions).Rows)
            {
                names.Add(Convert.ToString(row["TABLE_NAME"]));
            }
            return names;
        }
    }
}
