// Stand-in for the OLE DB provider (Mono's System.Data.OleDb is not implemented, and no Oracle or
// SQL Server can be had here): only the members sqDB and sqSqlQueryJob call, handing each query on
// to PostgreSQL through Npgsql. It reads sqDB's connection strings: SQL Server's Server ("." is this
// machine), Database, User Id, Password; Oracle's Data Source (HOST, PORT, SERVICE_NAME as the database).
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Npgsql;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal readonly NpgsqlConnection Connection;

        public OleDbConnection() : this("") { }
        public OleDbConnection(string connectionString)
        {
            Dictionary<string, string> parts = connectionString.Split(';').Where(p => p.Contains("="))
                .ToDictionary(p => p.Substring(0, p.IndexOf('=')).Trim().ToLower(), p => p.Substring(p.IndexOf('=') + 1).Trim());
            NpgsqlConnectionStringBuilder pg = new NpgsqlConnectionStringBuilder();
            string source;
            if (parts.TryGetValue("data source", out source))
            {
                pg.Host = Regex.Match(source, @"HOST=([^)]*)").Groups[1].Value;
                pg.Port = int.Parse(Regex.Match(source, @"PORT=([^)]*)").Groups[1].Value);
                pg.Database = Regex.Match(source, @"SERVICE_NAME=([^)]*)").Groups[1].Value;
            }
            else if (parts.TryGetValue("server", out source))
            {
                pg.Host = source == "." ? "localhost" : source;
                pg.Database = parts["database"];
            }
            if (parts.ContainsKey("user id"))
            {
                pg.Username = parts["user id"];
                pg.Password = parts["password"];
            }
            Connection = new NpgsqlConnection(pg.ConnectionString);
        }

        public ConnectionState State { get { return Connection.State; } }
        public void Open() { Connection.Open(); }
        public void Close() { Connection.Close(); }
    }

    public class OleDbCommand
    {
        readonly NpgsqlCommand command;
        public OleDbCommand(string commandText, OleDbConnection connection) { command = new NpgsqlCommand(commandText, connection.Connection); }
        public OleDbDataReader ExecuteReader() { return new OleDbDataReader(command.ExecuteReader()); }
    }

    public class OleDbDataReader
    {
        readonly NpgsqlDataReader reader;
        internal OleDbDataReader(NpgsqlDataReader reader) { this.reader = reader; }
        public int FieldCount { get { return reader.FieldCount; } }
        public string GetName(int i) { return reader.GetName(i); }
        public bool Read() { return reader.Read(); }
        public int GetValues(object[] values) { return reader.GetValues(values); }
        public void Close() { reader.Close(); }
    }
}
