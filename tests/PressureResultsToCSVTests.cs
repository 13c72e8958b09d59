/*
 * Tests the pressure results CSV exchangers on network.out, checking each exported value against a
 * PressureResultsReader opened on the same file. Expected works out the value each field should
 * have from the reader's primitives. Value and Stamp turn a CSV row and a time in seconds into
 * comparable forms. OutFileToCSVDataExchanger is tested for IDs, tags, time options, formatting,
 * appending, archiving and skipped elements. OutFileAllItemsToCSVDataExchanger is tested for
 * exporting every element of a field and refusing unknown fields.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;

using Syrofen.Calculations.Pressure.ResultsReader;
using Syrofen.DataIntegration.Water.PressureResults.OutFile.ToCSV;
using Xunit;

namespace Syrofen.DataIntegration.Water.Tests
{
    public class PressureResultsToCSVTests
    {
        private static readonly string Out = "SourceFile=" + Path.Combine(Run.Data, "network.out");
        private readonly PressureResultsReader m_reader = new PressureResultsReader();
        private readonly string m_folder = Run.NewFolder();

        public PressureResultsToCSVTests()
        {
            m_reader.Open(Path.Combine(Run.Data, "network.out"));
        }

        private static double Value(string[] row)
        {
            // The third column is the value, parsed invariantly.
            return double.Parse(row[2], CultureInfo.InvariantCulture);
        }

        private static string Stamp(int seconds)
        {
            // Counts seconds from DateTime's zero point, so 14400 gives "0001-01-01 04:00:00".
            return new DateTime(0).AddSeconds(seconds).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }

        private double Expected(string field, string id, int time)
        {
            switch (field)
            {
                case "Pressure": return m_reader.GetPressure(id, time);
                case "Flow": return m_reader.GetFlow(id, time);
                case "Level": return m_reader.GetHydraulicGrade(id, time) - m_reader.GetElevationForNode(id);
                // A pump with status 2.0 or lower expects a head of 0. Otherwise the head is the
                // tail node's grade minus the head node's grade.
                case "Pump Head": return m_reader.GetStatus(id, time) <= 2.0 ? 0.0 : m_reader.GetHydraulicGrade(m_reader.GetTailNodeID(id), time) - m_reader.GetHydraulicGrade(m_reader.GetHeadNodeID(id), time);
                // An ID that is a node uses that node's quality; any other ID uses the link's
                // average quality.
                case "Quality": return m_reader.NodeIDExists(id) ? m_reader.GetWaterQuality(id, time) : m_reader.GetAverageWaterQuality(id, time);
                default: throw new ArgumentException(field);
            }
        }

        [Theory]
        [InlineData("Pressure", "11")]
        [InlineData("Flow", "20")]
        [InlineData("Level", "2")]
        [InlineData("Pump Head", "8")]
        [InlineData("Quality", "12")]
        [InlineData("Quality", "22")]
        public void OneElementExportsTheReadersValueAtEveryReportTime(string field, string id)
        {
            Run run = Run.Exchange(new OutFileToCSVDataExchanger(), Run.Settings(m_folder, Out, "FieldName=" + field, "ElementIDs=" + id, "TimeOption=AllTimes", "ExchangePrecision=4"));

            Assert.True(run.Result, run.Log);
            var rows = Run.Rows(m_folder);
            // One row per reader time step, in order, each with the ID and that step's stamp.
            Assert.Equal(m_reader.TimeSteps.Length, rows.Count);
            for (int i = 0; i < rows.Count; i++)
            {
                Assert.Equal(new[] { id, Stamp(m_reader.TimeSteps[i]) }, rows[i].Take(2));
                // The expected value is rounded to four decimals, as ExchangePrecision=4 asks,
                // then compared to six places.
                Assert.Equal(Math.Round(Expected(field, id, m_reader.TimeSteps[i]), 4), Value(rows[i]), 6);
            }
            // At least one zero row shows the status branch of Expected was reached.
            if (field == "Pump Head")
                Assert.Contains(rows, r => Value(r) == 0.0);
        }

        [Fact]
        public void BatchExportsEveryElementOfTheFieldAndIgnoresTags()
        {
            Run run = Run.Exchange(new OutFileToCSVDataExchanger(), Run.Settings(m_folder, Out, "FieldName=Hydraulic Grade", "EnableBatch=true", "EnableElementTags=true", "ElementTags=a", "TimeOption=EndTime"));

            Assert.True(run.Result, run.Log);
            // Batch mode writes one row per node ID, in the reader's order. The tag settings have
            // no effect.
            Assert.Equal(m_reader.NodeIDs, Run.Rows(m_folder).Select(r => r[0]));
        }

        [Fact]
        public void ElementTagsNameTheRowsAndMustMatchTheIDsInNumber()
        {
            // Tags replace the IDs in the first column, in the same order.
            Run run = Run.Exchange(new OutFileToCSVDataExchanger(), Run.Settings(m_folder, Out, "FieldName=Pressure", "ElementIDs=10,12", "EnableElementTags=true", "ElementTags=North,South", "TimeOption=StartTime"));
            Assert.True(run.Result, run.Log);
            Assert.Equal(new[] { "North", "South" }, Run.Rows(m_folder).Select(r => r[0]));

            // The file is deleted first, so the later File.Exists check shows the second run wrote
            // nothing.
            File.Delete(Path.Combine(m_folder, "out.csv"));
            // One tag for two IDs fails the preparation with a warning.
            run = Run.Exchange(new OutFileToCSVDataExchanger(), Run.Settings(m_folder, Out, "FieldName=Pressure", "ElementIDs=10,12", "EnableElementTags=true", "ElementTags=North"));
            Assert.False(run.Before);
            Assert.Contains("Warning: The number of", run.Log);
            Assert.False(File.Exists(Path.Combine(m_folder, "out.csv")));
        }

        [Theory]
        [InlineData("StartTime", 0, 1)]
        [InlineData("EndTime", 4, 1)]
        [InlineData("AllTimes", 0, 5)]
        [InlineData("Default", 0, 5)]
        public void TimeOptionPicksTheReportTimes(string option, int first, int count)
        {
            Run run = Run.Exchange(new OutFileToCSVDataExchanger(), Run.Settings(m_folder, Out, "FieldName=Pressure", "ElementIDs=13", "TimeOption=" + option));

            Assert.True(run.Result, run.Log);
            // The expected stamps assume five report times, so EndTime is index 4. Default behaves
            // like AllTimes.
            Assert.Equal(m_reader.TimeSteps.Skip(first).Take(count).Select(Stamp), Run.Rows(m_folder).Select(r => r[1]));
        }

        [Fact]
        public void ValuesAreConvertedAndRoundedAndTheOptionalColumnsFollow()
        {
            // The lowercase field name is accepted and written back unchanged in the FieldName
            // column. Only the ID column's label is changed.
            Run run = Run.Exchange(new OutFileToCSVDataExchanger(), Run.Settings(m_folder, Out, "FieldName=pressure", "ElementIDs=10", "TimeOption=StartTime",
                "UnitConversionFactor=6.894757", "ExchangePrecision=1", "EnableUnitColumn=true", "UnitLabel=kPa", "EnableFieldNameColumn=true",
                "ElementIDColumnLabel=ID", "TimeStampFormat=HH:mm"));

            Assert.True(run.Result, run.Log);
            string[] lines = File.ReadAllLines(Path.Combine(m_folder, "out.csv"));
            Assert.Equal("ID,TimeStamp,Value,Unit,FieldName", lines[0]);
            string value = (m_reader.GetPressure("10", 0) * 6.894757).ToString("F1", CultureInfo.InvariantCulture);
            // Pressure at time 0 times the factor, with one decimal; the HH:mm format gives
            // "00:00".
            Assert.Equal("10,00:00," + value + ",kPa,pressure", lines[1]);
        }

        [Fact]
        public void AppendingKeepsOneHeaderAndArchivingCopiesTheFile()
        {
            string archive = Path.Combine(m_folder, "archive");
            var settings = Run.Settings(m_folder, Out, "FieldName=Pressure", "ElementIDs=10", "TimeOption=StartTime", "EnableAppend=true",
                "EnableArchive=true", "ArchiveDirectory=" + archive, "FileExtensionsToArchive=csv");

            // The same settings run twice, appending to one file and archiving it.
            Assert.True(Run.Exchange(new OutFileToCSVDataExchanger(), settings).Result);
            Assert.True(Run.Exchange(new OutFileToCSVDataExchanger(), settings).Result);

            string[] lines = File.ReadAllLines(Path.Combine(m_folder, "out.csv"));
            // One header, then the same data row twice: the second run appends its row without
            // another header.
            Assert.Equal(new[] { "ElementID,TimeStamp,Value", lines[1], lines[1] }, lines);
            // The archive folder must hold at least one copy named out_*.csv.
            Assert.NotEmpty(Directory.GetFiles(archive, "out_*.csv"));
        }

        [Fact]
        public void MissingResultsFileIsLoggedAndRefused()
        {
            Run run = Run.Exchange(new OutFileToCSVDataExchanger(), Run.Settings(m_folder, "SourceFile=" + Path.Combine(m_folder, "none.out"), "FieldName=Pressure", "ElementIDs=10"));

            Assert.False(run.Before);
            Assert.Contains("Error: Specified pressure output file '" + Path.Combine(m_folder, "none.out") + "' does not exist", run.Log);
        }

        [Fact]
        public void UnknownElementsAndFieldsTheElementLacksAreSkippedWithAMessage()
        {
            // Node 10 has no Flow, 999 is unknown, and only link 20 is exported.
            Run run = Run.Exchange(new OutFileToCSVDataExchanger(), Run.Settings(m_folder, Out, "FieldName=Flow", "ElementIDs=10,20,999", "TimeOption=StartTime"));

            Assert.True(run.Result, run.Log);
            Assert.Equal(new[] { "20" }, Run.Rows(m_folder).Select(r => r[0]));
            Assert.Contains("Unknown results field 'Flow' on 10", run.Log);
            Assert.Contains("Unknown 999", run.Log);
        }

        [Theory]
        [InlineData("Node Quality")]
        [InlineData("Link Quality")]
        [InlineData("Pump Head")]
        [InlineData("Level")]
        public void AllItemsExportsEveryElementAtEveryReportTime(string field)
        {
            Run run = Run.Exchange(new OutFileAllItemsToCSVDataExchanger(), Run.Settings(m_folder, Out, "FieldName=" + field, "TimeOption=AllTimes", "ExchangePrecision=4"));

            Assert.True(run.Result, run.Log);
            // Node and link quality cover every node or link, Level covers the tanks and Pump Head
            // the pumps.
            string[] ids = field == "Node Quality" ? m_reader.NodeIDs : field == "Link Quality" ? m_reader.LinkIDs : field == "Level" ? m_reader.TankIDs : m_reader.PumpIDs;
            var rows = Run.Rows(m_folder);
            // Rows are grouped by time step, then by ID in the reader's order, e.g. 3 IDs over 5
            // steps give 15 rows.
            Assert.Equal(ids.Length * m_reader.TimeSteps.Length, rows.Count);
            int row = 0;
            foreach (int time in m_reader.TimeSteps)
            {
                foreach (string id in ids)
                {
                    string kind = field == "Node Quality" || field == "Link Quality" ? "Quality" : field;
                    Assert.Equal(new[] { id, Stamp(time) }, rows[row].Take(2));
                    Assert.Equal(Math.Round(Expected(kind, id, time), 4), Value(rows[row++]), 6);
                }
            }
        }

        [Fact]
        public void AllItemsRefusesAnUnknownFieldName()
        {
            // An unknown field fails the run and leaves no CSV file.
            Run run = Run.Exchange(new OutFileAllItemsToCSVDataExchanger(), Run.Settings(m_folder, Out, "FieldName=Viscosity"));

            Assert.False(run.Result);
            Assert.Contains("Unknown results field 'Viscosity'", run.Log);
            Assert.False(File.Exists(Path.Combine(m_folder, "out.csv")));
        }
    }
}
