using System;

using Syrofen.Support.OOP.Configuration;
using Syrofen.Support.OOP.Logging;
using Syrofen.Support.Support;

namespace Syrofen.DataIntegration.Water
{
    /// <summary>
    /// The settings every simulation results export shares: the field, the time option, batch
    /// mode, and the unit conversion factor and precision of the exported values. Each is read
    /// from the configuration on first use.
    /// </summary>
    public abstract class SimulationResultsDataExchangeContextBase : UnitizedFieldDataExchangeContextBase
    {
        protected SimulationResultsDataExchangeContextBase(ActionLogger logger, IConfigurationReader configurationReader)
            : base(logger, configurationReader)
        {
        }

        public override string FieldName
        {
            get { return ConfigurationReader.ReadString(TextManager.Current["hdi_FieldName"]); }
        }

        public string TimeOption
        {
            get { return ConfigurationReader.ReadString(TextManager.Current["hdi_TimeOption"]); }
        }

        public bool EnableBatch
        {
            get { return ConfigurationReader.ReadBoolean(TextManager.Current["hdi_EnableBatch"], false); }
        }

        /// <summary>
        /// Every exported value is multiplied by this factor; 1 when the setting is absent.
        /// </summary>
        public double UnitConversionFactor
        {
            get { return ConfigurationReader.ReadDouble(TextManager.Current["hdi_UnitConversionFactor"], 1.0); }
        }

        /// <summary>
        /// Digits after the decimal point; 3 when the setting is absent.
        /// </summary>
        public int ExchangePrecision
        {
            get { return ConfigurationReader.ReadInteger(TextManager.Current["hdi_ExchangePrecision"], 3); }
        }
    }
}
