// Stand-in for the Oracle client and its server, which cannot be had here: only the members that
// src/ calls. Every connection opens the SQLite file named by the environment variable
// ORACLE_STANDIN_DB, whatever its connection string names, and commands run their SQL there.
using System;
using System.Collections.Generic;
using Mono.Data.Sqlite;

namespace Oracle.ManagedDataAccess.Client
{
    public class OracleConnection : IDisposable
    {
        internal SqliteConnection Database;

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// Kept only; the database is always the file named by ORACLE_STANDIN_DB.
        /// </summary>
        public string ConnectionString { get; set; }

        public void Open()
        {
            Database = new SqliteConnection("Data Source=" + Environment.GetEnvironmentVariable("ORACLE_STANDIN_DB"));
            Database.Open();
        }

        public void Close()
        {
            if (Database != null)
            {
                Database.Dispose();
                Database = null;
            }
        }

        public void Dispose()
        {
            Close();
        }
    }

    public class OracleParameter
    {
        public OracleParameter(string name, object value)
        {
            ParameterName = name;
            Value = value;
        }

        public string ParameterName { get; set; }

        public object Value { get; set; }
    }

    public class OracleCommand : IDisposable
    {
        public OracleConnection Connection { get; set; }

        public string CommandText { get; set; }

        /// <summary>
        /// Oracle adds a hidden ROWID column for it; no column that a caller reads depends on it.
        /// </summary>
        public bool AddRowid { get; set; }

        public List<OracleParameter> Parameters { get; } = new List<OracleParameter>();

        /// <summary>
        /// Runs CommandText on the connection's database; each parameter binds to :name.
        /// </summary>
        public OracleDataReader ExecuteReader()
        {
            if (Connection == null || Connection.Database == null)
            {
                throw new InvalidOperationException("Connection must be open for this operation");
            }
            SqliteCommand command = Connection.Database.CreateCommand();
            command.CommandText = CommandText;
            foreach (OracleParameter parameter in Parameters)
            {
                command.Parameters.Add(new SqliteParameter(":" + parameter.ParameterName, parameter.Value));
            }
            return new OracleDataReader(command);
        }

        public void Dispose()
        {
        }
    }

    public class OracleDataReader : IDisposable
    {
        private readonly SqliteCommand _command;
        private readonly SqliteDataReader _rows;

        internal OracleDataReader(SqliteCommand command)
        {
            _command = command;
            _rows = command.ExecuteReader();
        }

        public bool HasRows
        {
            get
            {
                return _rows.HasRows;
            }
        }

        public bool Read()
        {
            return _rows.Read();
        }

        public bool IsDBNull(int i)
        {
            return _rows.IsDBNull(i);
        }

        public string GetString(int i)
        {
            return _rows.GetString(i);
        }

        /// <summary>
        /// Throws for a value that does not fit in Int32, where SQLite's own GetInt32 cuts it.
        /// </summary>
        public int GetInt32(int i)
        {
            return Convert.ToInt32(_rows.GetInt64(i));
        }

        public void Dispose()
        {
            _rows.Dispose();
            _command.Dispose();
        }
    }
}
