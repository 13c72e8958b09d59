/*
 * Serves energy results for a turbine, whose fields differ from the pump kinds. It offers energy
 * generated and energy value, each cumulative and incremental, plus water power, wire power and
 * the efficiency. The context's field name selects a reader method, which is called with the
 * turbine's integer ID and the index of the requested time among the reader's rounded time steps.
 */
using Syrofen.DataIntegration.Water.ToCSV;
using Syrofen.Calculations.EnergyCost.ResultsReader;
using Syrofen.Support.OOP.Logging;

namespace Syrofen.DataIntegration.Water.EnergyResults.NrgFile
{
  public class NrgFileDataExchangeTurbine : NrgFileDataExchangeItemBase
  {
    public NrgFileDataExchangeTurbine(ActionLogger logger, 
                                  object elementIdentifier, 
                                  SimulationResultsDataExchangeContextBase dataExchangeContext,
                                  EnergyCostResultReader reader)
      : base(logger, elementIdentifier, dataExchangeContext, reader)
    {
    }

    /// <summary>
    /// Seven keys, matching the seven branches of GetValueForTimeImpl. Pump-only keys such as
    /// energy cost are rejected here, so the exchanger drops such items.
    /// </summary>
    public override bool GetSupportsResultField()
    {
      return GetIsAssociatedField(NrgFileFieldNameKeys.EnergyGeneratedCumulative) ||
             GetIsAssociatedField(NrgFileFieldNameKeys.EnergyGeneratedIncremental) ||
             GetIsAssociatedField(NrgFileFieldNameKeys.EnergyValueCumulative) ||
             GetIsAssociatedField(NrgFileFieldNameKeys.EnergyValueIncremental) ||
             GetIsAssociatedField(NrgFileFieldNameKeys.WaterPower) ||
             GetIsAssociatedField(NrgFileFieldNameKeys.WirePower) ||
             GetIsAssociatedField(NrgFileFieldNameKeys.WireToWaterEfficiency);
    }

    protected override double GetValueForTimeImpl(int timeInSeconds)
    {
      if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyGeneratedCumulative))
      {
        return Reader.GetTurbineTimeDetailCumulativeEnergyGenerated(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyGeneratedIncremental))
      {
        return Reader.GetTurbineTimeDetailIncrementalEnergyGenerated(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      // For turbines, the energy value keys read the reader's energy benefit figures.
      if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyValueCumulative))
      {
        return Reader.GetTurbineTimeDetailCumulativeEnergyBenefit(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyValueIncremental))
      {
        return Reader.GetTurbineTimeDetailIncrementalEnergyBenefit(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.WaterPower))
      {
        return Reader.GetTurbineTimeDetailWaterPower(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      if(GetIsAssociatedField(NrgFileFieldNameKeys.WirePower))
      {
        return Reader.GetTurbineTimeDetailWirePower(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      // For turbines, the wire-to-water efficiency key reads the reader's water-to-wire
      // efficiency.
      if(GetIsAssociatedField(NrgFileFieldNameKeys.WireToWaterEfficiency))
      {
        return Reader.GetTurbineTimeDetailWaterToWireEfficiency(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
      }

      // Returned when the field name matches none of the seven keys.
      return double.NaN;
    }
  }
}
