/*
 * Wraps one SQL text and connection string and runs the text against SQL Server, ODBC or OLE DB,
 * chosen by DatabaseType 0, 1 or 2. The constructor rejects blank SQL or connection strings.
 * GetConnection normalizes the connection string through the matching builder, writes it back to
 * ConnectionString and returns an open connection. GetDataReader then runs SqlCode on that
 * connection and hands back the reader. Failures are rethrown as a plain Exception made of a short
 * prefix and the inner message, so the original exception type and stack trace are not carried.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace WelteNo.Common.Development
{
    /// <summary>
    /// Helper class which encapsulates functions for calling SQL commands.
    /// </summary>
    public class SqlManager
    {
        /// <summary>
        /// SQL query code.
        /// </summary>
        public string SqlCode;

        /// <summary>
        /// Database connection string.
        /// </summary>
        public string ConnectionString;

        /// <summary>
        /// Database connection type.
        /// </summary>
        public int DatabaseType;

        /// <summary>
        /// Creates instance of SQL command manager.
        /// </summary>
        public SqlManager(string _SqlCode, string _ConnectionString, int _DatabaseType)
        {
            SqlCode = _SqlCode;
            ConnectionString = _ConnectionString;
            DatabaseType = _DatabaseType;
            // Validation runs only here; later writes to the public fields are not checked.
            ValidateArguments();
        }

        protected void ValidateArguments()
        {
            // Whitespace-only text is rejected as well, though the exception type says null.
            if (string.IsNullOrWhiteSpace(SqlCode))
                throw new ArgumentNullException("SqlCode");

            if (string.IsNullOrWhiteSpace(ConnectionString))
                throw new ArgumentNullException("ConnectionString");
        }

        public bool IsIntergatedSecurityEnabled
        {
            get
            {
                try
                {
                    // Only SQL Server (type 0) is inspected; ODBC and OLE DB always report false,
                    // whatever their strings contain.
                    switch (DatabaseType)
                    {
                        case 0:
                            var builder = new SqlConnectionStringBuilder(ConnectionString);
                            return builder.IntegratedSecurity;
                    }
                }
                catch (Exception ex)
                {
                    // A malformed SQL Server string is reported here, before any connection is
                    // attempted.
                    throw new Exception("Connection string is invalid, " + ex.Message);
                }

                return false;
            }
        }

        /// <summary>
        /// Creates a new SQL connection.
        /// </summary>
        public DbConnection GetConnection()
        {
            try
            {
                switch (DatabaseType)
                {
                    case 0:
                        var builderSql = new SqlConnectionStringBuilder(ConnectionString);
                        // Round-tripping through the builder writes the string back in the
                        // builder's form, and the field keeps that form for later calls.
                        ConnectionString = builderSql.ToString();
                        break;
                    case 1:
                        var builderOdbc = new OdbcConnectionStringBuilder(ConnectionString);
                        ConnectionString = builderOdbc.ToString();
                        break;
                    case 2:
                        var builderOleDb = new OleDbConnectionStringBuilder(ConnectionString);
                        ConnectionString = builderOleDb.ToString();
                        break;
                    default:
                        // Thrown inside the try, so the catch below rewraps it; an unknown type
                        // reports "Connection string is invalid, Database type specified is not
                        // supported."
                        throw new Exception("Database type specified is not supported.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Connection string is invalid, " + ex.Message);
            }

            DbConnection conn = null;
            try
            {
                switch (DatabaseType)
                {
                    case 0:
                        conn = new SqlConnection(ConnectionString);
                        break;
                    case 1:
                        conn = new OdbcConnection(ConnectionString);
                        break;
                    case 2:
                        conn = new OleDbConnection(ConnectionString);
                        break;
                    default:
                        throw new Exception("Database type specified is not supported.");
                }
                // The connection is returned already open; the caller owns it and must dispose it.
                conn.Open();
                return conn;
            }
            catch (Exception ex)
            {
                // Failures to open, such as an unreachable server, come back with this prefix.
                throw new Exception("Error connecting to database, " + ex.Message);
            }
        }

        /// <summary>
        /// Executes the SQL query.
        /// </summary>
        public IDataReader GetDataReader(DbConnection connection)
        {
            try
            {
                switch (DatabaseType)
                {
                    case 0:
                        // The as-cast yields null when the connection type does not match
                        // DatabaseType; ExecuteReader then throws, and the error is reported under
                        // the SQL command message.
                        var cmdSql = new SqlCommand(SqlCode, connection as SqlConnection);
                        // The reader uses default command behaviour, so closing it leaves the
                        // connection open.
                        return cmdSql.ExecuteReader();
                    case 1:
                        var cmdOdbc = new OdbcCommand(SqlCode, connection as OdbcConnection);
                        return cmdOdbc.ExecuteReader();
                    case 2:
                        var cmdOleDb = new OleDbCommand(SqlCode, connection as OleDbConnection);
                        return cmdOleDb.ExecuteReader();
                    default:
                        throw new Exception("Database type specified is not supported.");
                }
            }
            catch (Exception ex)
            {
                throw new Exception("Error executing SQL command, " + ex.Message);
            }
        }
    }
}
