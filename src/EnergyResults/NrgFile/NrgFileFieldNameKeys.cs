/*
 * Holds the resource keys for the energy result fields. The item classes pass each key through
 * TextManager.Current and compare the localized text, ignoring case, with the requested field
 * name, so the user-facing name comes from the resources and not from these strings. Pumps and
 * VSPBs use nine keys, pump stations eight, and turbines seven, including the energy generated and
 * energy value keys.
 */
namespace Syrofen.DataIntegration.Water.EnergyResults.NrgFile
{
	/// <summary>
	/// This struct associates an NRG file field with a string key used for lookup in the resources file.
	/// </summary>
	internal struct NrgFileFieldNameKeys
	{
		public const string EnergyCostCumulative = "hdiw_FieldName_EnergyCostCumulative";
		public const string EnergyCostIncremental = "hdiw_FieldName_EnergyCostIncremental";
		public const string EnergyGeneratedCumulative = "hdiw_FieldName_EnergyGeneratedCumulative";
		public const string EnergyGeneratedIncremental = "hdiw_FieldName_EnergyGeneratedIncremental";
		public const string EnergyUsedCumulative = "hdiw_FieldName_EnergyUsedCumulative";
		public const string EnergyUsedIncremental = "hdiw_FieldName_EnergyUsedIncremental";
		public const string EnergyValueCumulative = "hdiw_FieldName_EnergyValueCumulative";
		public const string EnergyValueIncremental = "hdiw_FieldName_EnergyValueIncremental";
		public const string MotorEfficiency = "hdiw_FieldName_MotorEfficiency";
		public const string PumpEfficiency = "hdiw_FieldName_PumpEfficiency";
		public const string WaterPower = "hdiw_FieldName_WaterPower";
		public const string WirePower = "hdiw_FieldName_WirePower";
		public const string WireToWaterEfficiency = "hdiw_FieldName_WireToWaterEfficiency";
	}
}
