/*
 * Serves energy-cost results for a single pump. The requested field name from the shared context
 * is matched against nine localized field names, and the matching reader method is called with the
 * pump's integer ID and the index of the requested time step. The base class turns the time in
 * seconds into that index through a map of the reader's rounded time steps, built on first use, so
 * a time that is not one of those steps makes the dictionary lookup throw.
 */
using Syrofen.DataIntegration.Water.ToCSV;
using Syrofen.Calculations.EnergyCost.ResultsReader;
using Syrofen.Support.OOP.Logging;

namespace Syrofen.DataIntegration.Water.EnergyResults.NrgFile
{
  public class NrgFileDataExchangePump : NrgFileDataExchangeItemBase
  {
    public NrgFileDataExchangePump(ActionLogger logger, 
                                   object elementIdentifier,
                                   SimulationResultsDataExchangeContextBase dataExchangeContext,
                                   EnergyCostResultReader reader)
      : base(logger, elementIdentifier, dataExchangeContext, reader)
    {
    }

    /// <summary>
    /// Lists the same nine keys that GetValueForTimeImpl checks. The exchanger discards any item
    /// for which this returns false, so a new field has to be added in both places.
    /// </summary>
    public override bool GetSupportsResultField()
    {
      return GetIsAssociatedField(NrgFileFieldNameKeys.EnergyCostCumulative) ||
             GetIsAssociatedField(NrgFileFieldNameKeys.EnergyCostIncremental) ||
             GetIsAssociatedField(NrgFileFieldNameKeys.EnergyUsedCumulative) ||
             GetIsAssociatedField(NrgFileFieldNameKeys.EnergyUsedIncremental) ||
             GetIsAssociatedField(NrgFileFieldNameKeys.MotorEfficiency) ||
             GetIsAssociatedField(NrgFileFieldNameKeys.PumpEfficiency) ||
             GetIsAssociatedField(NrgFileFieldNameKeys.WaterPower) ||
             GetIsAssociatedField(NrgFileFieldNameKeys.WirePower) ||
             GetIsAssociatedField(NrgFileFieldNameKeys.WireToWaterEfficiency);
    }

    /// <summary>
    /// Tests the keys in a fixed order and returns on the first match, and each test repeats the
    /// localized, case-insensitive name lookup. For example, a field name equal to the localized
    /// wire power name passes the first seven tests and reads the pump's wire power at the index of
    /// that time.
    /// </summary>
    protected override double GetValueForTimeImpl(int timeInSeconds)
    {
      if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyCostCumulative))
      {
        return Reader.GetPumpTimeDetailCumulativeEnergyCost(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyCostIncremental))
      {
        return Reader.GetPumpTimeDetailIncrementalEnergyCost(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyUsedCumulative))
      {
        return Reader.GetPumpTimeDetailCumulativeEnergyUsed(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyUsedIncremental))
      {
        return Reader.GetPumpTimeDetailIncrementalEnergyUsed(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.MotorEfficiency))
      {
        return Reader.GetPumpTimeDetailMotorEfficiency(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.PumpEfficiency))
      {
        return Reader.GetPumpTimeDetailPumpEfficiency(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.WaterPower))
      {
        return Reader.GetPumpTimeDetailWaterPower(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.WirePower))
      {
        return Reader.GetPumpTimeDetailWirePower(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.WireToWaterEfficiency))
      {
        return Reader.GetPumpTimeDetailWireToWaterEfficiency(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      // Reached only when the field name matches none of the nine keys.
      return double.NaN;
    }
    
  }
}
