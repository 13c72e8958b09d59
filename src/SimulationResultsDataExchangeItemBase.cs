using Syrofen.Support.OOP.Logging;

namespace Syrofen.DataIntegration.Water
{
    /// <summary>
    /// One element's simulation results. Time handling chosen here: results exist only at the
    /// report times of the results file, and the exchangers hand in exactly those times, so the
    /// default time handling and an explicit time option both read the value at the time given,
    /// and the aligned time of a value is that time, in seconds from the start that dates it.
    /// </summary>
    public abstract class SimulationResultsDataExchangeItemBase : DataExchangeItemBase
    {
        protected SimulationResultsDataExchangeItemBase(ActionLogger logger, object elementIdentifier, SimulationResultsDataExchangeContextBase dataExchangeContext)
            : base(logger, elementIdentifier, dataExchangeContext)
        {
        }

        public new SimulationResultsDataExchangeContextBase DataExchangeContext
        {
            get { return (SimulationResultsDataExchangeContextBase)base.DataExchangeContext; }
        }

        /// <summary>
        /// NaN when the element has no value at that time.
        /// </summary>
        public double GetValueForTime(int timeInSeconds, bool defaultTimeHandling)
        {
            return GetValueForTimeImpl(timeInSeconds);
        }

        public int GetAlignedTimeInSeconds(int timeInSeconds, long startDateTimeInTicks)
        {
            return timeInSeconds;
        }

        protected abstract double GetValueForTimeImpl(int timeInSeconds);
    }

    /// <summary>
    /// Every element of one kind at once, with the time handling of SimulationResultsDataExchangeItemBase.
    /// </summary>
    public abstract class SimulationResultsDataExchangeAllItemsBase : DataExchangeAllItemsBase
    {
        protected SimulationResultsDataExchangeAllItemsBase(ActionLogger logger, SimulationResultsDataExchangeContextBase dataExchangeContext)
            : base(logger, dataExchangeContext)
        {
        }

        /// <summary>
        /// One value per element, or a single NaN when the time has no results.
        /// </summary>
        public double[] GetValuesForTime(int timeInSeconds, bool defaultTimeHandling)
        {
            return GetValuesForTimeImpl(timeInSeconds);
        }

        public int GetAlignedTimeInSeconds(int timeInSeconds, long startDateTimeInTicks)
        {
            return timeInSeconds;
        }

        protected abstract double[] GetValuesForTimeImpl(int timeInSeconds);
    }
}
