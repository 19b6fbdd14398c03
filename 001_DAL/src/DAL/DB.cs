/*
 * Runs SQL Server statements and queries with the connection string named "source" from the
 * executable's configuration file. Each call opens its own connection and disposes it when done.
 * Execute and ExecuteResult catch every exception and report it as false or -1. Select lets
 * exceptions through and returns only the first result table.
 */
using System;
using System.Data.OleDb;
using System.Configuration;
using System.Data.SqlClient;
using System.Data;

namespace DAL
{
    public static class DB
    {
        /// <summary>
        /// The configuration is read again on every call. A missing "source" entry gives null, so
        /// the property access throws.
        /// </summary>
        private static string GetConnectionString()
        {

            return ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).ConnectionStrings.ConnectionStrings["source"]
                    .ConnectionString;
        }


        /// <summary>
        /// Returns true only when the statement ran without an exception. The affected row count is
        /// discarded, and any failure, including opening the connection, gives false.
        /// </summary>
        public static bool Execute(string queryString)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(GetConnectionString()))
                {
                    connection.Open();
                    SqlCommand command = new SqlCommand(queryString, connection);
                    command.ExecuteNonQuery();
                }
                return true;
            }
            catch
            {
                return false;
            }


        }


        /// <summary>
        /// Returns the new identity from the same batch, or -1 on any failure.
        /// </summary>
        public static int ExecuteResult(string queryString)
        {
            try
            {
                using (SqlConnection connection = new SqlConnection(GetConnectionString()))
                {
                    connection.Open();
                    // SCOPE_IDENTITY() in the same batch is the identity of this insert, not one that a
                    // trigger made in another table.
                    SqlCommand command = new SqlCommand(queryString + ";SELECT SCOPE_IDENTITY()", connection);
                    // SCOPE_IDENTITY() comes back as a decimal, so identity 42 arrives as 42m and
                    // converts to 42. When nothing was inserted it is NULL, and converting DBNull
                    // throws, which yields -1.
                    return Convert.ToInt32(command.ExecuteScalar());
                    
                }
            }
            catch
            {
                return -1;
            }


        }


        /// <summary>
        /// The adapter opens and closes the connection itself during Fill. A batch with several
        /// SELECTs fills several tables, but only the first is returned.
        /// </summary>
        public static DataTable Select(string queryString)
        {
                DataSet queryResult = new DataSet();
                using (SqlConnection connection = new SqlConnection(DB.GetConnectionString()))
                {
                    SqlDataAdapter dataAdapter = new SqlDataAdapter(new SqlCommand(queryString, connection));
                    dataAdapter.Fill(queryResult);
                    return queryResult.Tables[0];
                }



        }

    }
}
