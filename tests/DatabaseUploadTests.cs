/*
 * Tests full uploads by OutFileToDatabaseDataExchanger into a database of its own per test,
 * checking the rows against a PressureResultsReader opened on the same results file. Results finds
 * one element's values by joining a results table through its element tables to Elements and
 * ResultsTimesteps. AssertSeries then compares those values with the reader's, one time step at a
 * time. Other tests cover the projection warning, which quality columns get filled, the guard on
 * unfinished Uploads rows, rollbacks and a scenario with no results file.
 */
using System;
using System.IO;
using System.Linq;

using Syrofen.Calculations.Pressure.ResultsReader;
using Syrofen.DataIntegration.Water.PressureResults.OutFile.ToDatabase;
using Xunit;

namespace Syrofen.DataIntegration.Water.Tests
{
    public class DatabaseUploadTests : IDisposable
    {
        private readonly TestDatabase m_database = new TestDatabase();
        private readonly PressureResultsReader m_reader = new PressureResultsReader();

        public DatabaseUploadTests()
        {
            // The reader is opened in the constructor, so each test has its own reader over the
            // file the uploads are compared with.
            m_reader.Open(Path.Combine(Run.Data, "model.wtg_1_1.out"));
        }

        public void Dispose()
        {
            m_database.Dispose();
        }

        private Run Upload(string model, params string[] overrides)
        {
            return Run.Exchange(new OutFileToDatabaseDataExchanger(), null, m_database.Args(model, overrides));
        }

        private long Count(string table)
        {
            // The cast unboxes a long, and PostgreSQL's count(*) is bigint.
            return (long)m_database.Scalar("SELECT count(*) FROM \"" + table + "\"");
        }

        /// <summary>
        /// One result column of one element, by time step, through the element tables' keys.
        /// </summary>
        private object[] Results(string table, string elementTable, string column, int elementID, bool point = true)
        {
            // Point elements (junctions, hydrants, tanks, pumps, valves) reach Elements through
            // ElementsPoint; pipes pass point=false and join Elements directly.
            string elements = point
                ? "JOIN \"ElementsPoint\" p ON p.\"ElementsPointKey\" = s.\"ElementsPointKey\" JOIN \"Elements\" e ON e.\"ElementsKey\" = p.\"ElementsKey\""
                : "JOIN \"Elements\" e ON e.\"ElementsKey\" = s.\"ElementsKey\"";
            // Ordering by Timestep makes index i the value at i * 3600 seconds, as AssertSeries
            // expects.
            return m_database.Query("SELECT r.\"" + column + "\" FROM \"" + table + "\" r JOIN \"" + elementTable + "\" s ON s.\"" + elementTable + "Key\" = r.\"" + elementTable + "Key\" " + elements +
                " JOIN \"ResultsTimesteps\" t ON t.\"ResultsTimestepsKey\" = r.\"ResultsTimestepsKey\" WHERE e.\"ElementID\" = " + elementID + " ORDER BY t.\"Timestep\"").Select(r => r[0]).ToArray();
        }

        /// <summary>
        /// Needs exactly five values, at 0, 3600, 7200, 10800 and 14400 seconds, each equal to the
        /// reader's value to four decimal places.
        /// </summary>
        private static void AssertSeries(Func<int, double> expected, object[] actual)
        {
            Assert.Equal(5, actual.Length);
            for (int i = 0; i < actual.Length; i++)
                Assert.Equal(expected(i * 3600), Convert.ToDouble(actual[i]), 4);
        }

        [Fact]
        public void UploadWritesTheScenarioItsElementsAndTheResultsFilesValues()
        {
            Run run = Upload(TestDatabase.Model(), "Projection=EPSG:2229", "ShrinkDatabase=true", "UploadLabel=nightly");
            Assert.True(run.Result, run.Log);

            // Uploads must hold exactly one row. The first twelve columns are compared as values,
            // and the last three are RowsInserted, RowsUpdated and whether UploadStopDatetime was
            // set.
            object[] upload = m_database.Query("SELECT \"UploadLabel\", \"ScenarioLabel\", \"CalculationType\", \"CalculationStatus\", \"ResultsBalanced\", \"FlowSupplied\", \"FlowDemanded\", " +
                "\"FlowStored\", \"HydraulicTimestep\", \"FrictionMethod\", \"ScenarioStopDatetime\", \"ScenarioNotes\", \"RowsInserted\", \"RowsUpdated\", \"UploadStopDatetime\" IS NOT NULL FROM \"Uploads\"").Single();
            // ScenarioStopDatetime is four hours after DateTime's zero point, matching the last
            // step at 14400 seconds.
            Assert.Equal(new object[] { "nightly", "Base", "Age", "Success", true, 1562.5, 400.0, 1162.5, 60.0, "Hazen-Williams", new DateTime(1, 1, 1, 4, 0, 0), "Average day, age run" }, upload.Take(12));
            // RowsInserted must equal the sum of the row counts of these twenty tables, Uploads
            // and Units included.
            long written = new[] { "Uploads", "Units", "Elements", "ElementsPoint", "ElementsJunction", "ElementsHydrant", "ElementsReservoir", "ElementsTank", "ElementsPump", "ElementsValve",
                "ElementsIsolationValve", "ElementsPipe", "ResultsTimesteps", "ResultsJunction", "ResultsHydrant", "ResultsReservoir", "ResultsTank", "ResultsPump", "ResultsValve", "ResultsPipe" }.Sum(Count);
            Assert.Equal(new object[] { written, 1L, true }, upload.Skip(12));

            Assert.Equal("min", m_database.Scalar("SELECT \"Units\" FROM \"Units\" WHERE \"TableName\" = 'Uploads' AND \"ColumnName\" = 'HydraulicTimestep'"));
            Assert.Equal("m", m_database.Scalar("SELECT \"Units\" FROM \"Units\" WHERE \"TableName\" = 'ElementsPoint' AND \"ColumnName\" = 'Elevation'"));
            // 14 elements, 10 of them point elements, and 5 time steps, which is the length
            // AssertSeries expects.
            Assert.Equal(new[] { 14L, 10L, 3L, 1L, 1L, 1L, 2L, 1L, 1L, 4L, 5L }, new[] { "Elements", "ElementsPoint", "ElementsJunction", "ElementsHydrant", "ElementsReservoir",
                "ElementsTank", "ElementsPump", "ElementsValve", "ElementsIsolationValve", "ElementsPipe", "ResultsTimesteps" }.Select(Count));
            // The one hydrant's elevation is 695 times 0.3048, matching the "m" unit recorded for
            // Elevation just above.
            Assert.Equal(new object[] { "Hydrant", "H-13", "Zone North", 695 * 0.3048 }, m_database.Query("SELECT e.\"ElementType\", e.\"Label\", e.\"Zone\", p.\"Elevation\" FROM \"ElementsHydrant\" h " +
                "JOIN \"ElementsPoint\" p ON p.\"ElementsPointKey\" = h.\"ElementsPointKey\" JOIN \"Elements\" e ON e.\"ElementsKey\" = p.\"ElementsKey\"").Single());
            // Descending key order picks the pump with the highest key.
            Assert.Equal(new object[] { "Station A", true }, m_database.Query("SELECT \"PumpStation\", \"IsVariableSpeed\" FROM \"ElementsPump\" ORDER BY \"ElementsPumpKey\" DESC").First());
            Assert.Equal(new object[] { "Open", 22 }, m_database.Query("SELECT \"InitialSetting\", \"AssociatedPipeID\" FROM \"ElementsIsolationValve\" WHERE \"IsOperable\" IS NOT NULL").Single());
            // Pipe end node IDs are stored as text, "10" and "11", while ElementID compares as a
            // number.
            Assert.Equal(new object[] { "10", "11" }, m_database.Query("SELECT \"StartNodeID\", \"StopNodeID\" FROM \"ElementsPipe\" ORDER BY \"ElementsPipeKey\"").First());

            // With Projection=EPSG:2229, element 10's position is checked only to lie within a
            // box, not exactly.
            object[] position = m_database.Query("SELECT p.\"Latitude\", p.\"Longitude\" FROM \"ElementsPoint\" p JOIN \"Elements\" e ON e.\"ElementsKey\" = p.\"ElementsKey\" WHERE e.\"ElementID\" = 10").Single();
            Assert.InRange((double)position[0], 33.9, 34.2);
            Assert.InRange((double)position[1], -118.4, -118.1);

            AssertSeries(t => m_reader.GetPressure("11", t), Results("ResultsJunction", "ElementsJunction", "Pressure", 11));
            AssertSeries(t => m_reader.GetPressure("13", t), Results("ResultsHydrant", "ElementsHydrant", "Pressure", 13));
            AssertSeries(t => m_reader.GetWaterQuality("12", t), Results("ResultsJunction", "ElementsJunction", "Age", 12));
            // Tank level is expected as the tank node's hydraulic grade minus its elevation.
            AssertSeries(t => m_reader.GetHydraulicGrade("2", t) - m_reader.GetElevationForNode("2"), Results("ResultsTank", "ElementsTank", "Level", 2));
            // Pump 9's head is expected as the grade at node 10 minus the grade at node 1.
            AssertSeries(t => m_reader.GetHydraulicGrade("10", t) - m_reader.GetHydraulicGrade("1", t), Results("ResultsPump", "ElementsPump", "PumpHead", 9));
            AssertSeries(t => m_reader.GetFlow("20", t), Results("ResultsPipe", "ElementsPipe", "Flow", 20, false));
            Assert.Equal(new object[] { "On", "On", "Off", "Off", "On" }, Results("ResultsPump", "ElementsPump", "Status", 8));
            Assert.Equal(Enumerable.Repeat<object>("Active", 5), Results("ResultsValve", "ElementsValve", "Status", 7));
            // In this age run the Constituent column stays null at every time step.
            Assert.All(Results("ResultsJunction", "ElementsJunction", "Constituent", 12), v => Assert.IsType<DBNull>(v));
            Assert.Contains("Database shrunk.", run.Log);
        }

        [Fact]
        public void AnUnknownProjectionIsWarnedAndLeavesLatitudeAndLongitudeEmpty()
        {
            // An unknown projection does not fail the upload. It logs a warning and leaves every
            // latitude and longitude null.
            Run run = Upload(TestDatabase.Model(), "Projection=EPSG:999999");

            Assert.True(run.Result, run.Log);
            Assert.Contains("Warning: Invalid projection. You are using 'EPSG:999999'", run.Log);
            Assert.Equal(0L, m_database.Scalar("SELECT count(*) FROM \"ElementsPoint\" WHERE \"Latitude\" IS NOT NULL OR \"Longitude\" IS NOT NULL"));
        }

        [Theory]
        [InlineData(0, null)]
        [InlineData(2, "Constituent")]
        [InlineData(3, "Trace")]
        public void QualityColumnsAreWrittenOnlyForTheirCalculationType(int calculationType, string filled)
        {
            // The SQL passed to Model changes the model's calculation type before the upload.
            Assert.True(Upload(TestDatabase.Model("UPDATE FieldValues SET Value = " + calculationType + " WHERE FieldName = 'CalculationType';")).Result);

            // The filled column must have 25 values, 3 junctions plus 2 pumps times 5 time steps,
            // and the other two columns none. With type 0 even Age stays empty.
            foreach (string column in new[] { "Age", "Constituent", "Trace" })
                Assert.Equal(column == filled ? 25L : 0L, m_database.Scalar("SELECT (SELECT count(\"" + column + "\") FROM \"ResultsJunction\") + (SELECT count(\"" + column + "\") FROM \"ResultsPump\")"));
        }

        [Fact]
        public void AnUploadInProgressRefusesTheNextUnlessInDebugMode()
        {
            string model = TestDatabase.Model();
            Assert.True(Upload(model).Result);
            // A null UploadStopDatetime makes the finished upload look unfinished.
            m_database.Scalar("UPDATE \"Uploads\" SET \"UploadStopDatetime\" = NULL");

            // The next upload is refused with an error and adds no row; only DebugMode=true lets
            // it through, giving a second row.
            Run refused = Upload(model);
            Assert.False(refused.Result);
            Assert.Contains("Error: Another upload process is current in progress.", refused.Log);
            Assert.Equal(1L, Count("Uploads"));

            Assert.True(Upload(model, "DebugMode=true").Result);
            Assert.Equal(2L, Count("Uploads"));
        }

        [Fact]
        public void AnUploadThatMeetsAnotherAfterItsInsertClosesItsOwnRow()
        {
            string model = TestDatabase.Model();
            Assert.True(Upload(model).Result);
            // After each insert into Uploads with a label other than 'other', the trigger inserts
            // an 'other' row. The WHEN clause keeps it from firing on its own insert.
            m_database.Scalar("CREATE FUNCTION other_upload() RETURNS trigger AS $$ BEGIN INSERT INTO \"Uploads\" (\"UploadLabel\") VALUES ('other'); RETURN NEW; END $$ LANGUAGE plpgsql; " +
                "CREATE TRIGGER other_upload AFTER INSERT ON \"Uploads\" FOR EACH ROW WHEN (NEW.\"UploadLabel\" <> 'other') EXECUTE FUNCTION other_upload()");

            // With the trigger in place, the upload fails. Afterwards the only row without a stop
            // time is the trigger's, so the failed upload set the stop time on its own row.
            Assert.False(Upload(model, "EnableRollbacks=false").Result);
            Assert.Equal("other", m_database.Scalar("SELECT string_agg(\"UploadLabel\", ',') FROM \"Uploads\" WHERE \"UploadStopDatetime\" IS NULL"));
        }

        [Theory]
        [InlineData("true", 0L)]
        [InlineData("false", 14L)]
        public void AnUnsupportedFrictionMethodEndsTheUploadRolledBackOnlyWithRollbacks(string rollbacks, long elements)
        {
            // Friction method 9 is unsupported, and the exception escapes Run.Exchange.
            string model = TestDatabase.Model("UPDATE FieldValues SET Value = 9 WHERE FieldName = 'FrictionMethod';");

            Exception error = Assert.ThrowsAny<Exception>(() => Upload(model, "EnableRollbacks=" + rollbacks));
            Assert.Contains("Unsupported Friction Method: 9", error.Message);
            // With rollbacks nothing is left. Without them, the 14 elements and the one Uploads
            // row written before the failure stay.
            Assert.Equal(elements, Count("Elements"));
            Assert.Equal(elements == 0 ? 0L : 1L, Count("Uploads"));
        }

        [Fact]
        public void AScenarioWithoutAResultsFileWritesNothing()
        {
            // Scenario 2 has no results file. The upload throws FileNotFoundException, writes no
            // Uploads row and leaves no model copy at the temporary path checked below.
            Assert.Throws<FileNotFoundException>(() => Upload(TestDatabase.Model(), "ScenarioID=2"));
            Assert.Equal(0L, Count("Uploads"));
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "Bentley", "WaterGEMS", "SQL", "model.wtg")));
        }
    }
}
