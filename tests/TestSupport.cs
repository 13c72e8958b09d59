using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Microsoft.Data.Sqlite;
using Npgsql;
using Syrofen.DataIntegration;
using Syrofen.Support.OOP.Configuration;
using Syrofen.Support.OOP.Logging;
using Xunit;

// The database exchanger copies models into one shared temporary folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syrofen.DataIntegration.Water.Tests
{
    /// <summary>
    /// Runs an exchanger as the host does, with a settings file or command-line arguments, and
    /// keeps what it logged.
    /// </summary>
    internal sealed class Run
    {
        public static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");

        private readonly StringWriter m_log = new StringWriter();

        public bool Before { get; private set; }
        public bool Result { get; private set; }
        public string Log { get { return m_log.ToString(); } }

        public static Run Exchange(IDataExchanger exchanger, IConfigurationReader settings, params string[] args)
        {
            Run run = new Run();
            exchanger.Logger = new ActionLogger(run.m_log, OutputLevel.Debug);
            object context = exchanger.NewDataExchangeContext(settings, args);
            run.Before = exchanger.BeforeDoDataExchange(context);
            run.Result = run.Before && exchanger.DoDataExchange(context);
            return run;
        }

        /// <summary>
        /// Writes the settings to a file in a new folder; ExportFile defaults to out.csv there.
        /// </summary>
        public static ConfigurationReader Settings(string folder, params string[] lines)
        {
            List<string> all = new List<string>(lines);
            if (!all.Any(l => l.StartsWith("ExportFile=")))
                all.Add("ExportFile=" + Path.Combine(folder, "out.csv"));
            string file = Path.Combine(folder, "run.settings");
            File.WriteAllLines(file, all);
            return new ConfigurationReader(file);
        }

        public static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "syrofen-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// The CSV rows below the header, split into fields.
        /// </summary>
        public static List<string[]> Rows(string folder, bool header = true)
        {
            return File.ReadAllLines(Path.Combine(folder, "out.csv")).Skip(header ? 1 : 0).Select(l => l.Split(',')).ToList();
        }
    }

    /// <summary>
    /// A database of its own on the PostgreSQL server the environment names (loopback by
    /// default), and a copy of the test model beside its scenario's results.
    /// </summary>
    public sealed class TestDatabase : IDisposable
    {
        private static string Env(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        private static readonly string Host = Env("PGHOST", "localhost");
        private static readonly string Port = Env("PGPORT", "5432");
        private static readonly string User = Env("PGUSER", "syrofen");
        private static readonly string Password = Env("PGPASSWORD", "syrofen");

        public TestDatabase()
        {
            Name = "syrofen_test_" + Guid.NewGuid().ToString("N");
            using (NpgsqlConnection admin = Open(Env("PGDATABASE", "syrofen")))
                new NpgsqlCommand("CREATE DATABASE " + Name, admin).ExecuteNonQuery();
        }

        public string Name { get; private set; }

        public NpgsqlConnection Open(string database = null)
        {
            NpgsqlConnection connection = new NpgsqlConnection("Host=" + Host + ";Port=" + Port + ";Username=" + User + ";Password=" + Password + ";Database=" + (database ?? Name) + ";Pooling=false");
            connection.Open();
            return connection;
        }

        public object Scalar(string sql)
        {
            using (NpgsqlConnection connection = Open())
                return new NpgsqlCommand(sql, connection).ExecuteScalar();
        }

        public List<object[]> Query(string sql)
        {
            List<object[]> rows = new List<object[]>();
            using (NpgsqlConnection connection = Open())
            using (NpgsqlDataReader reader = new NpgsqlCommand(sql, connection).ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// The arguments of an upload of scenario 1 of the model, with the given ones replacing
        /// or adding to the defaults.
        /// </summary>
        public string[] Args(string model, params string[] overrides)
        {
            Dictionary<string, string> args = new Dictionary<string, string>
            {
                { "DatabaseHost", Host }, { "DatabasePort", Port }, { "DatabaseName", Name },
                { "DatabaseUser", User }, { "DatabasePassword", Password }, { "InputFile", model },
                { "ScenarioID", "1" }, { "CreateTables", "true" }, { "UploadLabel", "test" },
                { "ShrinkDatabase", "false" }, { "DebugMode", "false" }, { "Projection", "" },
                { "EnableRollbacks", "true" }, { "UseIntegerPrecision", "false" }, { "UseSinglePrecision", "false" },
            };
            foreach (string pair in overrides)
            {
                string[] parts = pair.Split(new[] { '=' }, 2);
                if (parts.Length == 1)
                    args.Remove(parts[0]);
                else
                    args[parts[0]] = parts[1];
            }
            return args.Select(a => a.Key + "=" + a.Value).ToArray();
        }

        /// <summary>
        /// model.wtg, its .sqlite made from model.sql (then changed by the given SQL) and the
        /// scenario's .out, in a new folder; returns the model's path.
        /// </summary>
        public static string Model(string changes = null)
        {
            string folder = Run.NewFolder();
            File.Copy(Path.Combine(Run.Data, "model.wtg"), Path.Combine(folder, "model.wtg"));
            File.Copy(Path.Combine(Run.Data, "model.wtg_1_1.out"), Path.Combine(folder, "model.wtg_1_1.out"));
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "model.wtg.sqlite") + ";Pooling=False"))
            {
                connection.Open();
                SqliteCommand command = connection.CreateCommand();
                command.CommandText = File.ReadAllText(Path.Combine(Run.Data, "model.sql")) + (changes ?? string.Empty);
                command.ExecuteNonQuery();
            }
            return Path.Combine(folder, "model.wtg");
        }

        public void Dispose()
        {
            NpgsqlConnection.ClearAllPools();
            using (NpgsqlConnection admin = Open(Env("PGDATABASE", "syrofen")))
                new NpgsqlCommand("DROP DATABASE IF EXISTS " + Name + " WITH (FORCE)", admin).ExecuteNonQuery();
        }
    }
}
