// Stand-in for the SQL Server data source of the shop's POS database, which does not run here.
// The same calls run on an SQLite file per database name in the Databases folder beside the
// program (Mono.Data.Sqlite). Opening "master" gives a table sysdatabases(name) listing those
// files. Host, user and password are taken and not checked.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace RENVILIN.Data.Source
{
    public class MSsqlSource : IDataSource, IDisposable
    {
        SqliteConnection connection;
        SqliteTransaction transaction;
        string commandText;
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        public void Open(string ip, string user, string password, string database, int timeout)
        {
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Databases");
            Directory.CreateDirectory(folder);
            // Here master is a new in-memory database built on each Open, so changes made through
            // it vanish, whereas SQL Server's master is a persistent system database.
            bool master = database == "master";
            connection = new SqliteConnection("Data Source=" + (master ? ":memory:" : Path.Combine(folder, database + ".db")) + ";Default Timeout=" + timeout);
            connection.Open();
            if (master)
            {
                CommandText = "create table sysdatabases(name varchar(128))";
                ExecuteNonQuery();
                foreach (string file in Directory.GetFiles(folder, "*.db"))
                {
                    CommandText = "insert into sysdatabases(name) values(@name)";
                    AddParameter("@name", Path.GetFileNameWithoutExtension(file));
                    ExecuteNonQuery();
                }
            }
        }

        public string CommandText
        {
            get => commandText;
            set { commandText = value; parameters.Clear(); }
        }

        public void AddParameter(string name, object value)
        {
            parameters[name] = value ?? DBNull.Value;
        }

        SqliteCommand Command()
        {
            var command = new SqliteCommand(commandText, connection, transaction);
            foreach (var parameter in parameters)
            {
                command.Parameters.AddWithValue(parameter.Key, parameter.Value);
            }
            return command;
        }

        public DbDataReader ExecuteReader(bool closeConnection)
        {
            return Command().ExecuteReader(closeConnection ? CommandBehavior.CloseConnection : CommandBehavior.Default);
        }

        public DataTable ExecuteDataTable()
        {
            var table = new DataTable();
            using (var reader = ExecuteReader(false))
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    table.Columns.Add(reader.GetName(i), typeof(object));
                }
                while (reader.Read())
                {
                    var values = new object[reader.FieldCount];
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            }
            return table;
        }

        public int ExecuteNonQuery()
        {
            using (var command = Command()) return command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            using (var command = Command()) return command.ExecuteScalar();
        }

        public void BeginTransaction()
        {
            transaction = connection.BeginTransaction();
        }

        public void Commit()
        {
            transaction.Commit();
            transaction = null;
        }

        public void Rollback()
        {
            transaction.Rollback();
            transaction = null;
        }

        public void Dispose()
        {
            transaction?.Dispose();
            connection?.Dispose();
        }
    }
}
