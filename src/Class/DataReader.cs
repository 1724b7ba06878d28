/*
 * Opens an Oracle connection inside the constructor, reads every flag_id from the flag table and
 * prints each value to the console. Errors raised while opening, querying or reading are caught,
 * and their message and stack trace are printed instead of being passed to the caller. The
 * connection lives only for the duration of the constructor.
 */
using System;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using Impinj.OctaneSdk;

namespace PelneDor.Class
{
    class DataReader
    {
        public DataReader()

        {
            string connectionString = "User Id=<db_user>; Password=<db_password>; Data Source=(DESCRIPTION = (ADDRESS = (PROTOCOL = TCP)(HOST = db-server.example)(PORT = 1521))(CONNECT_DATA = (SERVER = DEDICATED) (SERVICE_NAME = CUST19)));";

            // The using block closes and disposes the connection when the constructor leaves it,
            // including after the catch has run.
            using (OracleConnection m_dbconnection = new OracleConnection(connectionString))
            {
                m_dbconnection.ConnectionString = connectionString;

                try
                {
                    // Open DB link
                    m_dbconnection.Open();

                    OracleCommand command = new OracleCommand();
                    command.Connection = m_dbconnection;
                    command.AddRowid = true;
                    command.CommandText = @"select flag_id from flag";
                    using (OracleDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // GetInt32 throws on a NULL flag_id or a value outside Int32. That
                            // exception ends the loop and lands in the catch below, so later rows
                            // are not printed.
                            Console.WriteLine(reader.GetInt32(0));
                        }
                        reader.Dispose();
                    }
                    command.Dispose();
                }

                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }
        }
    }
}
