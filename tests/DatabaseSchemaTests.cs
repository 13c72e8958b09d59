/*
 * Tests the schema checks of OutFileToDatabaseDataExchanger, each against a database of its own
 * that TestDatabase provides and Dispose releases. Every test runs the exchanger through
 * Run.Exchange with arguments from Args for the model plus "key=value" overrides. It then checks
 * Before, the log text and PostgreSQL's information_schema. The tables that
 * OutfileToDatabaseTableSchemaInitializer describes are the reference, and the refused cases must
 * leave no table behind.
 */
using System;
using System.Linq;

using Syrofen.DataIntegration.Water.PressureResults.OutFile.ToDatabase;
using Xunit;

namespace Syrofen.DataIntegration.Water.Tests
{
    public class DatabaseSchemaTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test starts with a fresh database and
        /// model.
        /// </summary>
        private readonly TestDatabase m_database = new TestDatabase();
        private readonly string m_model = TestDatabase.Model();

        public void Dispose()
        {
            m_database.Dispose();
        }

        /// <summary>
        /// A new exchanger is built on each call, so a second call within one test shares no
        /// exchanger state with the first.
        /// </summary>
        private Run Before(params string[] overrides)
        {
            OutFileToDatabaseDataExchanger exchanger = new OutFileToDatabaseDataExchanger();
            Run run = Run.Exchange(exchanger, null, m_database.Args(m_model, overrides));
            return run;
        }

        /// <summary>
        /// Gives information_schema's data_type text for one column, such as "bigint" or "double
        /// precision". Both names are pasted into the SQL as given.
        /// </summary>
        private string ColumnType(string table, string column)
        {
            return (string)m_database.Scalar("SELECT data_type FROM information_schema.columns WHERE table_name = '" + table + "' AND column_name = '" + column + "'");
        }

        [Fact]
        public void CreatesEveryTableWithItsKeysOnceAndThenFindsItCompatible()
        {
            Run run = Run.Exchange(new OutFileToDatabaseDataExchanger(), null, m_database.Args(m_model, "ScenarioID=1"));
            Assert.True(run.Before, run.Log);

            // Every table the initializer describes, 21 in all, must match the database in column
            // count, primary key column name and foreign key count. A null ForeignKeys list counts
            // as zero.
            var tables = new OutfileToDatabaseTableSchemaInitializer().InitializeSchema().Tables;
            Assert.Equal(21, tables.Count);
            foreach (var table in tables)
            {
                Assert.Equal(table.Value.ColumnDataTypes.Count, Convert.ToInt32(m_database.Scalar("SELECT count(*) FROM information_schema.columns WHERE table_name = '" + table.Key + "'")));
                Assert.Equal(table.Value.PrimaryKeyColumnName, m_database.Scalar(
                    "SELECT k.column_name FROM information_schema.table_constraints c JOIN information_schema.key_column_usage k ON k.constraint_name = c.constraint_name " +
                    "WHERE c.table_name = '" + table.Key + "' AND c.constraint_type = 'PRIMARY KEY'"));
                Assert.Equal(table.Value.ForeignKeys == null ? 0 : table.Value.ForeignKeys.Count, Convert.ToInt32(m_database.Scalar(
                    "SELECT count(*) FROM information_schema.table_constraints WHERE table_name = '" + table.Key + "' AND constraint_type = 'FOREIGN KEY'")));
            }
            // Two foreign keys are checked by name for the table they point at: a tank row's
            // ElementsPoint row, and a time step's Uploads row.
            Assert.Equal("ElementsPoint", m_database.Scalar(
                "SELECT u.table_name FROM information_schema.referential_constraints r JOIN information_schema.constraint_column_usage u ON u.constraint_name = r.unique_constraint_name " +
                "WHERE r.constraint_name = 'FK_ElementsTank_ElementsPointKey'"));
            Assert.Equal("Uploads", m_database.Scalar("SELECT u.table_name FROM information_schema.referential_constraints r JOIN information_schema.constraint_column_usage u " +
                "ON u.constraint_name = r.unique_constraint_name WHERE r.constraint_name = 'FK_ResultsTimesteps_Uploads_RelatedUploadKey'"));
            Assert.Equal("2.0", m_database.Scalar("SELECT \"SchemaVersion\" FROM \"SchemaInfo\""));
            Assert.Contains("Update Database Schema", run.Log);

            // A second run with CreateTables=false must accept the existing schema and log no
            // update. SchemaInfo must still hold one row, so the check adds no version row.
            run = Before("CreateTables=false");
            Assert.True(run.Before, run.Log);
            Assert.DoesNotContain("Update Database Schema", run.Log);
            Assert.Equal(1L, m_database.Scalar("SELECT count(*) FROM \"SchemaInfo\""));
        }

        [Fact]
        public void AnEmptyDatabaseWithoutCreateTablesIsRefused()
        {
            // On an empty database without CreateTables, the schema check warns and fails, and no
            // table is made in the public schema.
            Run run = Before("CreateTables=false");

            Assert.False(run.Before);
            Assert.Contains("Warning: Database does not match expected schema", run.Log);
            Assert.Equal(0L, m_database.Scalar("SELECT count(*) FROM information_schema.tables WHERE table_schema = 'public'"));
        }

        /// <summary>
        /// Each case passes only the key, with no "=value", and the missing-argument message must
        /// name that key.
        /// </summary>
        [Theory]
        [InlineData("ShrinkDatabase", "ShrinkDatabase")]
        [InlineData("UseSinglePrecision", "UseSinglePrecision")]
        [InlineData("DatabaseName", "DatabaseName")]
        public void AMissingRequiredArgumentIsLoggedAndRefused(string argument, string logged)
        {
            Run run = Before(argument);

            Assert.False(run.Before);
            Assert.Contains("Missing required command line argument '" + logged + "'", run.Log);
        }

        /// <summary>
        /// "0" is a number but not positive, and "first" is not a number. Both must be refused
        /// before any table is made.
        /// </summary>
        [Theory]
        [InlineData("0")]
        [InlineData("first")]
        public void AScenarioIDThatIsNotAPositiveNumberIsRefused(string scenario)
        {
            Assert.False(Before("ScenarioID=" + scenario).Before);
            Assert.Equal(0L, m_database.Scalar("SELECT count(*) FROM information_schema.tables WHERE table_schema = 'public'"));
        }

        /// <summary>
        /// Both flags false give bigint keys and double precision results, and both true give
        /// integer and real. ElementID stays integer and UploadLabel character varying either way.
        /// </summary>
        [Theory]
        [InlineData("false", "false", "bigint", "double precision")]
        [InlineData("true", "true", "integer", "real")]
        public void PrecisionFlagsPickTheColumnTypes(string integer, string single, string integerType, string floatType)
        {
            Assert.True(Before("UseIntegerPrecision=" + integer, "UseSinglePrecision=" + single).Before);

            Assert.Equal(integerType, ColumnType("Elements", "ElementsKey"));
            Assert.Equal(floatType, ColumnType("ResultsJunction", "Pressure"));
            Assert.Equal("integer", ColumnType("Elements", "ElementID"));
            Assert.Equal("character varying", ColumnType("Uploads", "UploadLabel"));
        }
    }
}
