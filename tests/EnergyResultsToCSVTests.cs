/*
 * Tests NrgFileToCSVDataExchanger on network.nrg in the test data, each test writing into a new
 * folder. Series reads the expected values straight from the file's record lines. The theory
 * checks that each field's series is scaled by the factor and rounded to the precision. The facts
 * check batch mode, the warnings for fields an element kind lacks and for unknown IDs, and the
 * error when no pressure results file sits beside the energy file.
 */
using System.Globalization;
using System.IO;
using System.Linq;

using Syrofen.DataIntegration.Water.EnergyResults.NrgFile.ToCSV;
using Xunit;

namespace Syrofen.DataIntegration.Water.Tests
{
    public class EnergyResultsToCSVTests
    {
        private static readonly string Nrg = "SourceFile=" + Path.Combine(Run.Data, "network.nrg");
        private readonly string m_folder = Run.NewFolder();

        /// <summary>
        /// The series of that record in network.nrg.
        /// </summary>
        private static double[] Series(string record)
        {
            // Single needs exactly one line that starts with the record and a space. The rest is
            // split on spaces and parsed invariantly, so a line "R 1.5 2" for record "R" gives
            // [1.5, 2].
            string line = File.ReadAllLines(Path.Combine(Run.Data, "network.nrg")).Single(l => l.StartsWith(record + " "));
            return line.Substring(record.Length).Split(' ', System.StringSplitOptions.RemoveEmptyEntries).Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// The record labels differ from the field names, e.g. "Wire To Water Efficiency" on
        /// turbine 22 reads the WaterToWireEfficiency record.
        /// </summary>
        [Theory]
        [InlineData("Energy Cost (Cumulative)", "9", "Pump 9 CumulativeEnergyCost")]
        [InlineData("Motor Efficiency", "12", "VSPB 12 MotorEfficiency")]
        [InlineData("Wire Power", "13", "PumpStation 13 WirePower")]
        [InlineData("Energy Value (Incremental)", "22", "Turbine 22 IncrementalEnergyBenefit")]
        [InlineData("Wire To Water Efficiency", "22", "Turbine 22 WaterToWireEfficiency")]
        public void ExportsTheFilesSeriesTimesTheFactor(string field, string id, string record)
        {
            Run run = Run.Exchange(new NrgFileToCSVDataExchanger(), Run.Settings(m_folder, Nrg, "FieldName=" + field, "ElementIDs=" + id, "TimeOption=AllTimes", "UnitConversionFactor=2", "ExchangePrecision=3"));

            Assert.True(run.Result, run.Log);
            var rows = Run.Rows(m_folder);
            // Each expected value is the file value times 2, formatted with three decimals,
            // following UnitConversionFactor=2 and ExchangePrecision=3.
            Assert.Equal(Series(record).Select(v => (2 * v).ToString("F3", CultureInfo.InvariantCulture)), rows.Select(r => r[2]));
            Assert.All(rows, r => Assert.Equal(id, r[0]));
            Assert.Equal("0001-01-01 04:00:00", rows.Last()[1]);
        }

        [Fact]
        public void BatchClassifiesTheResultsFilesIDsAndSkipsTheRest()
        {
            // Batch mode takes its IDs from the file rather than from ElementIDs, and EndTime
            // gives one row per exported element.
            Run run = Run.Exchange(new NrgFileToCSVDataExchanger(), Run.Settings(m_folder, Nrg, "FieldName=Energy Cost (Cumulative)", "EnableBatch=true", "TimeOption=EndTime"));

            Assert.True(run.Result, run.Log);
            Assert.Equal(new[] { "12", "13", "9" }, Run.Rows(m_folder).Select(r => r[0]));
            // Turbine 22 lacks this field and is warned. The space after "Unknown 8" keeps the
            // check from matching a longer ID.
            Assert.Contains("Warning: Unknown results field 'Energy Cost (Cumulative)' on 22", run.Log);
            Assert.Contains("Warning: Unknown 8 ", run.Log);
        }

        [Fact]
        public void FieldsAKindLacksTanksAndUnknownIDsAreWarnedAndSkipped()
        {
            // 13 lacks Motor Efficiency, 2 and 999 are unknown to the energy file, and only 9 is
            // exported.
            Run run = Run.Exchange(new NrgFileToCSVDataExchanger(), Run.Settings(m_folder, Nrg, "FieldName=Motor Efficiency", "ElementIDs=13,2,999,9", "TimeOption=StartTime"));

            Assert.True(run.Result, run.Log);
            Assert.Equal(new[] { "9" }, Run.Rows(m_folder).Select(r => r[0]));
            Assert.Contains("Warning: Unknown results field 'Motor Efficiency' on 13", run.Log);
            Assert.Contains("Warning: Unknown 2 ", run.Log);
            Assert.Contains("Warning: Unknown 999 ", run.Log);
        }

        [Fact]
        public void AMissingPressureResultsFileBesideTheEnergyFileIsAnError()
        {
            // The copy has no alone.out beside it, and the error names that path.
            File.Copy(Path.Combine(Run.Data, "network.nrg"), Path.Combine(m_folder, "alone.nrg"));
            Run run = Run.Exchange(new NrgFileToCSVDataExchanger(), Run.Settings(m_folder, "SourceFile=" + Path.Combine(m_folder, "alone.nrg"), "FieldName=Wire Power", "ElementIDs=13"));

            Assert.False(run.Before);
            Assert.Contains("Error: Specified pressure output file '" + Path.Combine(m_folder, "alone.out") + "' does not exist", run.Log);
        }
    }
}
