/*
 * Serves energy-cost results for an element the exchanger classifies as VSPB, using the same nine
 * fields as the pump item but the reader's VSPB methods. The requested field name from the shared
 * context selects one reader call, made with the element's integer ID and the index of the
 * requested time. That index comes from the base class's map of the reader's time steps, which is
 * built on first use and throws for a time that is not one of the steps.
 */
using Syrofen.DataIntegration.Water.ToCSV;
using Syrofen.Calculations.EnergyCost.ResultsReader;
using Syrofen.Support.OOP.Logging;

namespace Syrofen.DataIntegration.Water.EnergyResults.NrgFile
{
  public class NrgFileDataExchangeVSPB : NrgFileDataExchangeItemBase
  {
    public NrgFileDataExchangeVSPB(ActionLogger logger,
                                   object elementIdentifier,
                                   SimulationResultsDataExchangeContextBase dataExchangeContext,
                                   EnergyCostResultReader reader)
      : base(logger, elementIdentifier, dataExchangeContext, reader)
    {
    }

    /// <summary>
    /// Keep this list and the branches in GetValueForTimeImpl identical, because a name matched
    /// here but not there would yield NaN for every time step.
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
    /// Checks the keys in order and returns the first match. For example, a field name equal to the
    /// localized incremental energy used name fails the first three tests and reads the incremental
    /// energy used at that step.
    /// </summary>
    protected override double GetValueForTimeImpl(int timeInSeconds)
    {
      if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyCostCumulative))
      {
        return Reader.GetVspbTimeDetailCumulativeEnergyCost(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyCostIncremental))
      {
        return Reader.GetVspbTimeDetailIncrementalEnergyCost(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyUsedCumulative))
      {
        return Reader.GetVspbTimeDetailCumulativeEnergyUsed(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyUsedIncremental))
      {
        return Reader.GetVspbTimeDetailIncrementalEnergyUsed(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.MotorEfficiency))
      {
        return Reader.GetVspbTimeDetailMotorEfficiency(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.PumpEfficiency))
      {
        return Reader.GetVspbTimeDetailPumpEfficiency(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.WaterPower))
      {
        return Reader.GetVspbTimeDetailWaterPower(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.WirePower))
      {
        return Reader.GetVspbTimeDetailWirePower(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.WireToWaterEfficiency))
      {
        return Reader.GetVspbTimeDetailWireToWaterEfficiency(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      // Fallback for a field name that matches no key.
      return double.NaN;
    }

    
  }
}
