/*
 * Exports one results field for every element that has it, as CSV rows of element ID, time stamp
 * and value, read from a results reader that a subclass supplies. DoDataExchange opens the reader,
 * lets WriteCSVResults do the work and closes the reader afterwards, even when writing throws.
 * WriteCSVResults asks the subclass for the element IDs of the field and builds one all-items
 * exchange item. That item returns the values of every element at a time step in one array, and
 * the array is paired with the ID list by position. Time steps come from the reader and are
 * filtered by the context's time option.
 */
using System;

using Syrofen.DataIntegration.Support;
using Syrofen.DataIntegration.ToCSV;
using Syrofen.Support.OOP.Library;
using Syrofen.Support.OOP.Logging;

namespace Syrofen.DataIntegration.Water.ToCSV
{
    public abstract class ResultsFileAllItemsToCSVDataExchangerBase : FileToCSVDataExchangerBase
    {
        /// <summary>
        /// The context is cast with as, so a SimulationResultsToCSVDataExchangeContext is expected.
        /// The reader is opened before the try block, and only WriteCSVResults is covered by the
        /// finally block that closes it.
        /// </summary>
        public override bool DoDataExchange(object dataExchangeContext)
        {
            SimulationResultsToCSVDataExchangeContext context = dataExchangeContext as SimulationResultsToCSVDataExchangeContext;
            OpenResultsReader(context);

            try
            {
                return WriteCSVResults(context);
            }
            finally
            {
                CloseResultsReader();
            }
        }

        /// <summary>
        /// No element tag check is made here, unlike in the per-element exchanger, because every
        /// row uses the element IDs read for the field name.
        /// </summary>
        public override bool BeforeDoDataExchange(object dataExchangeContext)
        {
            return base.BeforeDoDataExchange(dataExchangeContext);
        }

        private bool WriteCSVResults(SimulationResultsToCSVDataExchangeContext dataExchangeContext)
        {
            IToCSVOptions toCSVOptions = dataExchangeContext;

            int writtenResults = 0;
            string[] elementIDs;

            GetElementIDs(dataExchangeContext, out elementIDs);

            // With no IDs for the field name, an info message is logged and false is returned
            // before the output file is opened, so nothing is written.
            if (elementIDs.Length == 0)
            {
                if (Logger != null)
                    Logger.WriteMessage(OutputLevel.Info, Syrofen.Support.Support.TextManager.Current["hdiw_LogMessage_UnknownResultsField", dataExchangeContext.FieldName, ""]);

                return false;
            }

            // One item serves all elements. It is created from the first ID, which must parse as
            // an integer, and it must return one value per ID in the same order for each time
            // step.
            SimulationResultsDataExchangeAllItemsBase netSimulationResultsDataExchangeItem = NewDataExchangeAllItems(Convert.ToInt32(elementIDs[0]), dataExchangeContext) as SimulationResultsDataExchangeAllItemsBase;
            if (netSimulationResultsDataExchangeItem == null)
                return false;


            // The optional unit and field-name columns are the same on every row, so their suffix
            // is built once here. With both enabled it is ",<unit label>,<field name>".
            string tagLine = string.Empty;
            if (toCSVOptions.EnableUnitColumn)
                tagLine += "," + toCSVOptions.UnitLabel;

            if (toCSVOptions.EnableFieldNameColumn)
                tagLine += "," + dataExchangeContext.FieldName;

            int[] timeSteps;
            bool defaultTimeHandling;
            GetTimeSteps(dataExchangeContext, out timeSteps, out defaultTimeHandling);
            // Read once and reused to align and format every time stamp.
            long startDateTimeInTicks = GetStartDateTimeInTicks();

            // The writer is opened only after the checks above, so the early returns leave nothing
            // open to close.
            if (!OpenStreamWriter(dataExchangeContext))
                return false;

            try
            {
                WriteHeaderRow(toCSVOptions);

                foreach (int timeStep in timeSteps)
                {
                    double[] valuesForTime = netSimulationResultsDataExchangeItem.GetValuesForTime(timeStep, defaultTimeHandling);

                    // A one-element array holding NaN is treated as no data for this step, and the
                    // step produces no rows.
                    if (valuesForTime.Length == 1 && double.IsNaN(valuesForTime[0]))
                        continue;

                    // Values are matched to IDs by index, so a step whose array length differs
                    // from the ID count is skipped rather than written against the wrong IDs.
                    if (valuesForTime.Length != elementIDs.Length)
                        continue;


                    string offsetTimeStamp = SupportLibrary.GetOffsetTimeStampFromTimeInSeconds(netSimulationResultsDataExchangeItem.GetAlignedTimeInSeconds(timeStep, startDateTimeInTicks), startDateTimeInTicks, toCSVOptions.TimeStampFormatString);

                    // Example: IDs ["12","15"], values [2.0, 3.5] and a conversion factor of 10
                    // give rows for 20 and 35, formatted to ExchangePrecision and followed by the
                    // tag suffix. IDs of 100000000 or more are parsed but write no row and are not
                    // counted.
                    for (int i = 0; i < valuesForTime.Length; i++)
                        if (Convert.ToInt32(elementIDs[i]) < 100000000)
                        {
                            string convertedResultString = ToStringLibrary.DoubleToFixedPointDecimal(valuesForTime[i] * dataExchangeContext.UnitConversionFactor, dataExchangeContext.ExchangePrecision, false);

                            string lineOfResultsToWrite = elementIDs[i] + "," + offsetTimeStamp + "," + convertedResultString + tagLine;

                            StreamWriter.WriteLine(lineOfResultsToWrite);
                            writtenResults++;
                        }

                }
            }
            finally
            {
                // The writer is closed even if a row write throws. The line count is logged only
                // when the method finishes normally.
                CloseStreamWriter();
            }

            if (Logger != null)
                Logger.WriteMessage(OutputLevel.Verbose, Syrofen.Support.Support.TextManager.Current["hdi_LogMessage_LinesWritten", ToStringLibrary.IntegerToString(writtenResults, false, false)]);

            return true;
        }

        private void WriteHeaderRow(IToCSVOptions toCSVOptions)
        {
            // The header is written only when the file is not being appended to, and its column
            // order matches the data rows.
            if (!IsAppending && toCSVOptions.EnableColumnHeaders)
            {
                string columnHeaderRow = toCSVOptions.ElementIDColumnLabel + ","
                                       + toCSVOptions.TimeStampColumnLabel + ","
                                       + toCSVOptions.ValueColumnLabel;
                if (toCSVOptions.EnableUnitColumn)
                    columnHeaderRow += "," + toCSVOptions.UnitColumnLabel;

                if (toCSVOptions.EnableFieldNameColumn)
                    columnHeaderRow += "," + toCSVOptions.FieldNameColumnLabel;

                StreamWriter.WriteLine(columnHeaderRow);
            }
        }

        private void GetTimeSteps(SimulationResultsToCSVDataExchangeContext dataExchangeContext, out int[] timeSteps, out bool defaultTimeHandling)
        {
            int[] allTimeSteps = GetTimeStepsFromReader();

            timeSteps = allTimeSteps;
            defaultTimeHandling = false;
            // Default keeps every step but passes default time handling to the item. StartTime and
            // EndTime keep only the first or last step, so they need the reader to report at least
            // one step. AllTimes and any unmapped option keep every step with default handling
            // off.
            switch (SupportLibrary.GetDataExchangeTimeOption(dataExchangeContext.TimeOption))
            {
                case DataExchangeTimeOption.Default:
                    defaultTimeHandling = true;
                    break;
                case DataExchangeTimeOption.StartTime:
                    timeSteps = new int[] { allTimeSteps[0] };
                    break;
                case DataExchangeTimeOption.EndTime:
                    timeSteps = new int[] { allTimeSteps[allTimeSteps.Length - 1] };
                    break;
                case DataExchangeTimeOption.AllTimes:
                    timeSteps = allTimeSteps;
                    break;
            }
        }

        private void GetElementIDs(SimulationResultsToCSVDataExchangeContext dataExchangeContext, out string[] elementIDs)
        {
            elementIDs = GetElementIDsForFieldName(dataExchangeContext.FieldName);
        }

        /// <summary>
        /// Receives the first element ID as a boxed int, not the whole ID list.
        /// </summary>
        protected abstract DataExchangeAllItemsBase NewDataExchangeAllItems(object elementIdentifier, DataExchangeContextBase dataExchangeContext);

        protected abstract void OpenResultsReader(DataExchangeContextBase dataExchangeContext);

        protected abstract void CloseResultsReader();

        protected abstract int[] GetTimeStepsFromReader();

        protected abstract long GetStartDateTimeInTicks();

        /// <summary>
        /// Each returned ID is later parsed with Convert.ToInt32, so each must be an integer
        /// string.
        /// </summary>
        protected abstract string[] GetElementIDsForFieldName(string fieldName);
    }
}
