// Stand-in for the host program's energy cost results reader
// (Syrofen.Calculations.EnergyCost.ResultsReader). No public format exists for these results, so
// it reads this plain text format, one record a line (blank lines and # comments skipped):
//   TimeSteps <seconds> <seconds> ...
//   <Kind> <element ID> <Quantity> <value per time step> ...
//   StorageBeginningHGL <tank ID> <value>
// Kind is Pump, VSPB (variable speed pump battery), PumpStation or Turbine. Quantities are
// Discharge, CumulativeEnergyCost, IncrementalEnergyCost, CumulativeEnergyUsed,
// IncrementalEnergyUsed, MotorEfficiency, PumpEfficiency, WaterPower, WirePower,
// WireToWaterEfficiency; turbines have CumulativeEnergyGenerated, IncrementalEnergyGenerated,
// CumulativeEnergyBenefit, IncrementalEnergyBenefit and WaterToWireEfficiency instead of the
// cost, used and efficiency series. An absent element, quantity or step gives NaN.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Syrofen.Calculations.EnergyCost.ResultsReader
{
    public class EnergyCostResultReader
    {
        private double[] m_timeSteps = new double[0];
        private readonly Dictionary<string, double[]> m_series = new Dictionary<string, double[]>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<int, double> m_storageBeginningHGL = new Dictionary<int, double>();

        /// <summary>
        /// Reads the whole file; throws for a missing file or a line it cannot read.
        /// </summary>
        public void Open(string fileName)
        {
            Close();
            int lineNumber = 0;
            foreach (string line in File.ReadAllLines(fileName))
            {
                lineNumber++;
                string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0 || parts[0].StartsWith("#"))
                    continue;

                if (parts[0] == "TimeSteps")
                    m_timeSteps = ParseValues(parts, 1, lineNumber);
                else if (parts[0] == "StorageBeginningHGL" && parts.Length == 3)
                    m_storageBeginningHGL[ParseID(parts[1], lineNumber)] = ParseValues(parts, 2, lineNumber)[0];
                else if (parts.Length >= 3)
                    m_series[Key(parts[0], ParseID(parts[1], lineNumber), parts[2])] = ParseValues(parts, 3, lineNumber);
                else
                    throw new InvalidDataException("Line " + lineNumber + " of '" + fileName + "' is not an energy results record.");
            }
        }

        public void Close()
        {
            m_timeSteps = new double[0];
            m_series.Clear();
            m_storageBeginningHGL.Clear();
        }

        public double[] GetTimesteps()
        {
            return m_timeSteps;
        }

        public double GetStorageBeginningHGL(int tankID)
        {
            double value;
            return m_storageBeginningHGL.TryGetValue(tankID, out value) ? value : double.NaN;
        }

        public double GetPumpTimeDetailDischarge(int id, int step) { return Get("Pump", id, "Discharge", step); }
        public double GetPumpTimeDetailCumulativeEnergyCost(int id, int step) { return Get("Pump", id, "CumulativeEnergyCost", step); }
        public double GetPumpTimeDetailIncrementalEnergyCost(int id, int step) { return Get("Pump", id, "IncrementalEnergyCost", step); }
        public double GetPumpTimeDetailCumulativeEnergyUsed(int id, int step) { return Get("Pump", id, "CumulativeEnergyUsed", step); }
        public double GetPumpTimeDetailIncrementalEnergyUsed(int id, int step) { return Get("Pump", id, "IncrementalEnergyUsed", step); }
        public double GetPumpTimeDetailMotorEfficiency(int id, int step) { return Get("Pump", id, "MotorEfficiency", step); }
        public double GetPumpTimeDetailPumpEfficiency(int id, int step) { return Get("Pump", id, "PumpEfficiency", step); }
        public double GetPumpTimeDetailWaterPower(int id, int step) { return Get("Pump", id, "WaterPower", step); }
        public double GetPumpTimeDetailWirePower(int id, int step) { return Get("Pump", id, "WirePower", step); }
        public double GetPumpTimeDetailWireToWaterEfficiency(int id, int step) { return Get("Pump", id, "WireToWaterEfficiency", step); }

        public double GetVspbTimeDetailDischarge(int id, int step) { return Get("VSPB", id, "Discharge", step); }
        public double GetVspbTimeDetailCumulativeEnergyCost(int id, int step) { return Get("VSPB", id, "CumulativeEnergyCost", step); }
        public double GetVspbTimeDetailIncrementalEnergyCost(int id, int step) { return Get("VSPB", id, "IncrementalEnergyCost", step); }
        public double GetVspbTimeDetailCumulativeEnergyUsed(int id, int step) { return Get("VSPB", id, "CumulativeEnergyUsed", step); }
        public double GetVspbTimeDetailIncrementalEnergyUsed(int id, int step) { return Get("VSPB", id, "IncrementalEnergyUsed", step); }
        public double GetVspbTimeDetailMotorEfficiency(int id, int step) { return Get("VSPB", id, "MotorEfficiency", step); }
        public double GetVspbTimeDetailPumpEfficiency(int id, int step) { return Get("VSPB", id, "PumpEfficiency", step); }
        public double GetVspbTimeDetailWaterPower(int id, int step) { return Get("VSPB", id, "WaterPower", step); }
        public double GetVspbTimeDetailWirePower(int id, int step) { return Get("VSPB", id, "WirePower", step); }
        public double GetVspbTimeDetailWireToWaterEfficiency(int id, int step) { return Get("VSPB", id, "WireToWaterEfficiency", step); }

        public double GetPumpStationTimeDetailDischarge(int id, int step) { return Get("PumpStation", id, "Discharge", step); }
        public double GetPumpStationTimeDetailCumulativeEnergyCost(int id, int step) { return Get("PumpStation", id, "CumulativeEnergyCost", step); }
        public double GetPumpStationTimeDetailIncrementalEnergyCost(int id, int step) { return Get("PumpStation", id, "IncrementalEnergyCost", step); }
        public double GetPumpStationTimeDetailCumulativeEnergyUsed(int id, int step) { return Get("PumpStation", id, "CumulativeEnergyUsed", step); }
        public double GetPumpStationTimeDetailIncrementalEnergyUsed(int id, int step) { return Get("PumpStation", id, "IncrementalEnergyUsed", step); }
        public double GetPumpStationTimeDetailPumpEfficiency(int id, int step) { return Get("PumpStation", id, "PumpEfficiency", step); }
        public double GetPumpStationTimeDetailWaterPower(int id, int step) { return Get("PumpStation", id, "WaterPower", step); }
        public double GetPumpStationTimeDetailWirePower(int id, int step) { return Get("PumpStation", id, "WirePower", step); }
        public double GetPumpStationTimeDetailWireToWaterEfficiency(int id, int step) { return Get("PumpStation", id, "WireToWaterEfficiency", step); }

        public double GetTurbineTimeDetailDischarge(int id, int step) { return Get("Turbine", id, "Discharge", step); }
        public double GetTurbineTimeDetailCumulativeEnergyGenerated(int id, int step) { return Get("Turbine", id, "CumulativeEnergyGenerated", step); }
        public double GetTurbineTimeDetailIncrementalEnergyGenerated(int id, int step) { return Get("Turbine", id, "IncrementalEnergyGenerated", step); }
        public double GetTurbineTimeDetailCumulativeEnergyBenefit(int id, int step) { return Get("Turbine", id, "CumulativeEnergyBenefit", step); }
        public double GetTurbineTimeDetailIncrementalEnergyBenefit(int id, int step) { return Get("Turbine", id, "IncrementalEnergyBenefit", step); }
        public double GetTurbineTimeDetailWaterPower(int id, int step) { return Get("Turbine", id, "WaterPower", step); }
        public double GetTurbineTimeDetailWirePower(int id, int step) { return Get("Turbine", id, "WirePower", step); }
        public double GetTurbineTimeDetailWaterToWireEfficiency(int id, int step) { return Get("Turbine", id, "WaterToWireEfficiency", step); }

        private double Get(string kind, int id, string quantity, int step)
        {
            double[] series;
            if (!m_series.TryGetValue(Key(kind, id, quantity), out series) || step < 0 || step >= series.Length)
                return double.NaN;
            return series[step];
        }

        private static string Key(string kind, int id, string quantity)
        {
            return kind + "|" + id.ToString(CultureInfo.InvariantCulture) + "|" + quantity;
        }

        private static int ParseID(string text, int lineNumber)
        {
            int id;
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out id))
                throw new InvalidDataException("Line " + lineNumber + ": element ID '" + text + "' is not a number.");
            return id;
        }

        private static double[] ParseValues(string[] parts, int start, int lineNumber)
        {
            double[] values = new double[Math.Max(parts.Length - start, 0)];
            for (int i = 0; i < values.Length; i++)
            {
                if (!double.TryParse(parts[start + i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    throw new InvalidDataException("Line " + lineNumber + ": '" + parts[start + i] + "' is not a number.");
            }
            return values;
        }
    }
}
