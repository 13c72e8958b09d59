/*
 * Serves energy-cost results for a pump station with the same field dispatch as the pump item, but
 * over eight keys, because motor efficiency is not offered here. The field name from the shared
 * context picks the reader method. The base class turns the requested seconds into a time-step
 * index, which throws if the time is not one of the reader's steps.
 */
using Syrofen.DataIntegration.Water.ToCSV;
using Syrofen.Calculations.EnergyCost.ResultsReader;
using Syrofen.Support.OOP.Logging;

namespace Syrofen.DataIntegration.Water.EnergyResults.NrgFile
{
	public class NrgFileDataExchangePumpStation : NrgFileDataExchangeItemBase
	{
		public NrgFileDataExchangePumpStation(ActionLogger logger, 
																	 object elementIdentifier,
																	 SimulationResultsDataExchangeContextBase dataExchangeContext,
																	 EnergyCostResultReader reader)
			: base(logger, elementIdentifier, dataExchangeContext, reader)
		{
		}

		/// <summary>
		/// Must stay in step with GetValueForTimeImpl. Since motor efficiency is not listed, the
		/// exchanger drops a pump station item asked for that field and logs an unknown results
		/// field warning.
		/// </summary>
		public override bool GetSupportsResultField()
		{
			return GetIsAssociatedField(NrgFileFieldNameKeys.EnergyCostCumulative) ||
						 GetIsAssociatedField(NrgFileFieldNameKeys.EnergyCostIncremental) ||
						 GetIsAssociatedField(NrgFileFieldNameKeys.EnergyUsedCumulative) ||
						 GetIsAssociatedField(NrgFileFieldNameKeys.EnergyUsedIncremental) ||
						 GetIsAssociatedField(NrgFileFieldNameKeys.PumpEfficiency) ||
						 GetIsAssociatedField(NrgFileFieldNameKeys.WaterPower) ||
						 GetIsAssociatedField(NrgFileFieldNameKeys.WirePower) ||
						 GetIsAssociatedField(NrgFileFieldNameKeys.WireToWaterEfficiency);
		}

		/// <summary>
		/// The first matching key wins, and every branch passes the station's integer ID and the
		/// time-step index to the matching pump station reader method.
		/// </summary>
		protected override double GetValueForTimeImpl(int timeInSeconds)
		{
			if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyCostCumulative))
			{
				return Reader.GetPumpStationTimeDetailCumulativeEnergyCost(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
			}

			if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyCostIncremental))
			{
				return Reader.GetPumpStationTimeDetailIncrementalEnergyCost(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
			}

			if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyUsedCumulative))
			{
				return Reader.GetPumpStationTimeDetailCumulativeEnergyUsed(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
			}

			if(GetIsAssociatedField(NrgFileFieldNameKeys.EnergyUsedIncremental))
			{
				return Reader.GetPumpStationTimeDetailIncrementalEnergyUsed(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
			}

			if(GetIsAssociatedField(NrgFileFieldNameKeys.PumpEfficiency))
			{
				return Reader.GetPumpStationTimeDetailPumpEfficiency(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
			}

			if(GetIsAssociatedField(NrgFileFieldNameKeys.WaterPower))
			{
				return Reader.GetPumpStationTimeDetailWaterPower(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
			}

			if(GetIsAssociatedField(NrgFileFieldNameKeys.WirePower))
			{
				return Reader.GetPumpStationTimeDetailWirePower(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
			}

			if(GetIsAssociatedField(NrgFileFieldNameKeys.WireToWaterEfficiency))
			{
				return Reader.GetPumpStationTimeDetailWireToWaterEfficiency(EnergyCostsID, GetTimeStepIndex(timeInSeconds));
			}

			// Returned when no key matches, which includes a request for motor efficiency.
			return double.NaN;
		}
		
	}
}
