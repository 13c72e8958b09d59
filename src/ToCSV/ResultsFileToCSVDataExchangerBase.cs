/*
 * Exports one results field as CSV rows of element identifier, time stamp and value, one element
 * at a time, read from a results reader that a subclass supplies. BeforeDoDataExchange rejects a
 * run whose element tags and IDs differ in count. DoDataExchange then opens the reader, and
 * WriteCSVResults writes rows for each element at each selected time step before the reader is
 * closed. In batch mode the elements come from the subclass for the field name. Otherwise they are
 * the IDs configured in the context, optionally labelled in the output by the tag at the same
 * position.
 */
using System;
using System.Collections.Generic;

using Syrofen.DataIntegration.Support;
using Syrofen.DataIntegration.ToCSV;
using Syrofen.Support.OOP.Library;
using Syrofen.Support.OOP.Logging;

namespace Syrofen.DataIntegration.Water.ToCSV
{
    public abstract class ResultsFileToCSVDataExchangerBase : FileToCSVDataExchangerBase
    {
        /// <summary>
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

        public override bool BeforeDoDataExchange(object dataExchangeContext)
        {
            SimulationResultsToCSVDataExchangeContext context = dataExchangeContext as SimulationResultsToCSVDataExchangeContext;

            // The tag check runs before the base checks, so a mismatch stops the run without
            // calling them.
            if (!ValidateElementTags(context))
                return false;

            return base.BeforeDoDataExchange(dataExchangeContext);
        }

        private bool ValidateElementTags(SimulationResultsToCSVDataExchangeContext dataExchangeContext)
        {
            // Batch rows never use tags, so the count check is skipped in batch mode.
            if (dataExchangeContext.EnableBatch)
                return true;

            // Tags are looked up by element index when rows are written, so both lists must be the
            // same length. The context removes duplicates from both lists first, so IDs "5,7,5"
            // with tags "A,B,C" give 2 IDs against 3 tags and fail the check.
            if (dataExchangeContext.EnableElementTags && dataExchangeContext.ElementIDs.Count != dataExchangeContext.ElementTags.Count)
            {
                if (Logger != null)
                    Logger.WriteMessage(OutputLevel.Warning, Syrofen.Support.Support.TextManager.Current["hdiw_LogMessage_ElementTagsEnabledAndCountDoesNotMatchIDs"]);

                return false;
            }

            return true;
        }

        private bool WriteCSVResults(SimulationResultsToCSVDataExchangeContext dataExchangeContext)
        {
            // Unlike the all-items exchanger, the writer is opened before the IDs and time steps
            // are read. An empty ID list therefore still produces a file holding only the header
            // when headers are enabled.
            if (!OpenStreamWriter(dataExchangeContext))
                return false;

            IToCSVOptions toCSVOptions = dataExchangeContext;

            int writtenResults = 0;

            try
            {
                WriteHeaderRow(toCSVOptions);

                IList<int> elementIDs;
                int[] timeSteps;
                bool defaultTimeHandling;

                GetElementIDs(dataExchangeContext, out elementIDs);
                GetTimeSteps(dataExchangeContext, out timeSteps, out defaultTimeHandling);
                long startDateTimeInTicks = GetStartDateTimeInTicks();

                for (int elementIndex = 0; elementIndex < elementIDs.Count; elementIndex++)
                {
                    SimulationResultsDataExchangeItemBase netSimulationResultsDataExchangeItem = NewDataExchangeItem(elementIDs[elementIndex], dataExchangeContext) as SimulationResultsDataExchangeItemBase;
                    // An element whose item is not a SimulationResultsDataExchangeItemBase is
                    // skipped with no row and no message.
                    if (netSimulationResultsDataExchangeItem == null)
                        continue;

                    foreach (int timeStep in timeSteps)
                    {
                        double value = netSimulationResultsDataExchangeItem.GetValueForTime(timeStep, defaultTimeHandling);

                        // A NaN value writes no row and is not counted.
                        if (double.IsNaN(value))
                            continue;

                        // Conversion happens before formatting, so ExchangePrecision applies to
                        // the converted value; 0.5 with a factor of 1000 is written as 500 at that
                        // precision.
                        value *= dataExchangeContext.UnitConversionFactor;

                        string offsetTimeStamp = Support.SupportLibrary.GetOffsetTimeStampFromTimeInSeconds(netSimulationResultsDataExchangeItem.GetAlignedTimeInSeconds(timeStep, startDateTimeInTicks), startDateTimeInTicks, toCSVOptions.TimeStampFormatString);
                        string convertedResultString = ToStringLibrary.DoubleToFixedPointDecimal(value, dataExchangeContext.ExchangePrecision, false);

                        string lineOfResultsToWrite;

                        // Batch takes precedence over tags, matching ValidateElementTags, which
                        // ignores tags in batch mode. The tag at elementIndex lines up with the
                        // element only because GetElementIDs returns ElementIDs outside batch
                        // mode. Example: IDs [5,7] with tags ["A","B"] give rows starting with
                        // "B," for element 7.
                        if (dataExchangeContext.EnableBatch)
                        {
                            lineOfResultsToWrite = GetElementIdentifierString(netSimulationResultsDataExchangeItem) + "," + offsetTimeStamp + "," + convertedResultString;
                        }
                        else if (dataExchangeContext.EnableElementTags)
                        {
                            lineOfResultsToWrite = dataExchangeContext.ElementTags[elementIndex] + "," + offsetTimeStamp + "," + convertedResultString;
                        }
                        else
                        {
                            lineOfResultsToWrite = GetElementIdentifierString(netSimulationResultsDataExchangeItem) + "," + offsetTimeStamp + "," + convertedResultString;
                        }

                        if (toCSVOptions.EnableUnitColumn)
                            lineOfResultsToWrite += "," + toCSVOptions.UnitLabel;

                        if (toCSVOptions.EnableFieldNameColumn)
                            lineOfResultsToWrite += "," + dataExchangeContext.FieldName;

                        StreamWriter.WriteLine(lineOfResultsToWrite);
                        writtenResults++;

                        // Every row is also logged at debug level with its full text.
                        if (Logger != null)
                            Logger.WriteMessage(OutputLevel.Debug, Syrofen.Support.Support.TextManager.Current["hdi_LogMessage_WritingToCSVFile", lineOfResultsToWrite]);
                    }
                }
            }
            finally
            {
                // The writer is closed even when a write throws. The count message runs only when
                // the method finishes normally.
                CloseStreamWriter();
            }

            if (Logger != null)
                Logger.WriteMessage(OutputLevel.Verbose, Syrofen.Support.Support.TextManager.Current["hdi_LogMessage_LinesWritten", ToStringLibrary.IntegerToString(writtenResults, false, false)]);

            return true;
        }

        private void WriteHeaderRow(IToCSVOptions toCSVOptions) 
        {
            // The unit and field-name columns appear in the header under the same options that add
            // them to the data rows, so headers and values line up.
            if (!IsAppending && toCSVOptions.EnableColumnHeaders)
            {
                string columnHeaderRow = toCSVOptions.ElementIDColumnLabel + "," + toCSVOptions.TimeStampColumnLabel + "," + toCSVOptions.ValueColumnLabel;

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
            // Default keeps every step with default time handling on. StartTime and EndTime pick
            // the first or last step and need at least one step from the reader. AllTimes and any
            // unmapped option keep all steps with default handling off.
            switch (SupportLibrary.GetDataExchangeTimeOption(dataExchangeContext.TimeOption))
            {
                case DataExchangeTimeOption.Default:
                    defaultTimeHandling = true;
                    break;
                case DataExchangeTimeOption.StartTime:
                    timeSteps = new int[]{ allTimeSteps[0] };
                    break;
                case DataExchangeTimeOption.EndTime:
                    timeSteps = new int[] { allTimeSteps[allTimeSteps.Length - 1] };
                    break;
                case DataExchangeTimeOption.AllTimes:
                    timeSteps = allTimeSteps;
                    break;
            }
        }

        private void GetElementIDs(SimulationResultsToCSVDataExchangeContext dataExchangeContext, out IList<int> elementIDs)
        {
            // In batch mode the subclass supplies every element that holds the field. Otherwise
            // the context's de-duplicated IDs are used in their configured order.
            if (dataExchangeContext.EnableBatch)
            {
                elementIDs = GetElementIDsForFieldName(dataExchangeContext.FieldName);
            }
            else
            {
                elementIDs = dataExchangeContext.ElementIDs;
            }
        }

        protected abstract DataExchangeItemBase NewDataExchangeItem(object elementIdentifier, DataExchangeContextBase dataExchangeContext);

        /// <summary>
        /// Supplies the row identifier whenever element tags are not in use.
        /// </summary>
        protected abstract string GetElementIdentifierString(DataExchangeItemBase dataExchangeItem);

        protected abstract void OpenResultsReader(DataExchangeContextBase dataExchangeContext);

        protected abstract void CloseResultsReader();

        protected abstract int[] GetTimeStepsFromReader();

        protected abstract long GetStartDateTimeInTicks();

        protected abstract IList<int> GetElementIDsForFieldName(string fieldName);
    }
}
