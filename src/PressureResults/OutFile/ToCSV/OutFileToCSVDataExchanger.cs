/*
 * Supplies a results exchanger that writes simulation results to CSV one element at a time,
 * reading from a pressure results file. The overrides open and close a results reader on the
 * source file path and hand over its time steps and start time. They map each field name to
 * integer element IDs and build one exchange item for each element identifier. They also read each
 * item's PressureResultsID back as its identifier string. All overrides and every item share one
 * lazily created reader.
 */
using System;
using System.Collections.Generic;

using Syrofen.Support.OOP;
using Syrofen.Support.OOP.Logging;
using Syrofen.Support.OOP.Configuration;
using Syrofen.Support.OOP.FileSystem;
using Syrofen.Support.Support;
using Syrofen.Support.Units;

using Syrofen.Calculations.Pressure.ResultsReader;

using DataIntegrationSupportNamespace = Syrofen.DataIntegration.Support;
using ToCSVNamespace = Syrofen.DataIntegration.Water.ToCSV;

namespace Syrofen.DataIntegration.Water.PressureResults.OutFile.ToCSV
{
    /// <summary>
    /// Differs from the all-items exchanger in that each item is bound to a single identifier, and
    /// the field-to-ID mapping returns integer lists.
    /// </summary>
    public class OutFileToCSVDataExchanger : Water.ToCSV.ResultsFileToCSVDataExchangerBase
    {
// ==================================================================
// region Member Vars
// ==================================================================
        private PressureResultsReader m_reader = null;

        
// ==================================================================
// endregion
// ==================================================================




// ==================================================================
// region Constructors/Destructors
// ==================================================================

        public OutFileToCSVDataExchanger()
                :base()
        {
        }

// ==================================================================
// endregion
// ==================================================================




// ==================================================================
// region Methods
// ==================================================================
        override protected object NewToCSVDataExchangeContext(ActionLogger logger, IConfigurationReader configurationReader)
        {
            // NewDataExchangeItem casts the context it receives to
            // SimulationResultsDataExchangeContextBase and reads FieldName from it.
            return new Syrofen.DataIntegration.Water.ToCSV.SimulationResultsToCSVDataExchangeContext(logger, configurationReader);
        }

        override protected void OpenResultsReader(DataExchangeContextBase dataExchangeContext)
        {
            // A source that is not a FilePath makes this as cast null, and GetFullPath then throws
            // a NullReferenceException.
            FilePath resultsFile = dataExchangeContext.DataExchangeSource as FilePath;
            Reader.Open(resultsFile.GetFullPath());
        }

        override protected void CloseResultsReader()
        {
            // The closed reader stays in m_reader and is reused by the next OpenResultsReader.
            Reader.Close();
        }

        override protected int[] GetTimeStepsFromReader()
        {
            return Reader.TimeSteps;
        }

        protected override DataExchangeItemBase NewDataExchangeItem(object elementIdentifier, DataExchangeContextBase dataExchangeContext)
        {
            // This is an as cast, so a context of another type reaches the item constructors as
            // null.
            SimulationResultsDataExchangeContextBase simulationResultsDataExchangeContext =
                dataExchangeContext as SimulationResultsDataExchangeContextBase;

            OutFileDataExchangeItemBase outFileDataExchangeItem = null;

            // check elementID's type before figuring out what a valid field is...
            ElementType elementType = GetElementType(elementIdentifier);

            // Each item receives the element identifier along with the shared reader, so every
            // item is tied to one element.
            switch (elementType)
            {
                case ElementType.Tank:
                    outFileDataExchangeItem = new OutFileDataExchangeTank(Logger, elementIdentifier, simulationResultsDataExchangeContext, Reader);
                    break;
                case ElementType.Node:
                    outFileDataExchangeItem = new OutFileDataExchangeNode(Logger, elementIdentifier, simulationResultsDataExchangeContext, Reader);
                    break;
                case ElementType.Link:
                    outFileDataExchangeItem = new OutFileDataExchangeLink(Logger, elementIdentifier, simulationResultsDataExchangeContext, Reader);
                    break;
                case ElementType.Pump:
                    outFileDataExchangeItem = new OutFileDataExchangePump(Logger, elementIdentifier, simulationResultsDataExchangeContext, Reader);
                    break;
                default:
                    // An unknown identifier is only logged, and only when a logger is set; the
                    // item stays null and is returned as null.
                    if (Logger != null)
                    { Logger.WriteMessage(OutputLevel.Verbose, TextManager.Current["hdiw_LogMessage_UnknownElement", elementIdentifier.ToString()]); }
                    break;
            }

            // confirm that the valid type supports the current result field...
            if (outFileDataExchangeItem != null &&
                outFileDataExchangeItem.GetSupportsResultField() == false)
            {
                // simulation results doesn't have a valid field for the element type...
                if (Logger != null)
                { Logger.WriteMessage(OutputLevel.Verbose, TextManager.Current["hdiw_LogMessage_UnknownResultsField", simulationResultsDataExchangeContext.FieldName, elementIdentifier.ToString()]); }
                // Null means no item for this identifier, both for unknown elements and for fields
                // the element kind lacks.
                return null;
            }
            
            return outFileDataExchangeItem;
        }
        
        override protected long GetStartDateTimeInTicks()
        {
              // Passed through from the reader with no conversion.
              return Reader.StartDateTime;
        }

        /// <summary>
        /// Reports the item's PressureResultsID, not the identifier given to NewDataExchangeItem.
        /// Any item that is not an OutFileDataExchangeItemBase makes the cast null, and the
        /// property read then throws.
        /// </summary>
        override protected String GetElementIdentifierString(DataExchangeItemBase dataExchangeItem)
        {
            OutFileDataExchangeItemBase outFileDataExchangeItemBase = dataExchangeItem as OutFileDataExchangeItemBase;
            return outFileDataExchangeItemBase.PressureResultsID;
        }
        

        /// <summary>
        /// Compares against localized resource text case-insensitively. Each string ID array goes
        /// through StringIDArrayToIntList with the same second argument. Node fields here are
        /// Demand, HydraulicGrade and Pressure, and link fields are Flow, Headloss, Setting, Status
        /// and Velocity. Level maps to tanks and PumpHead to pumps.
        /// </summary>
        override protected IList<int> GetElementIDsForFieldName(String fieldName)
        {

            // special case for mapping general field names into specific
            // simulation results subkey field names...
            if (fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Demand"], StringComparison.InvariantCultureIgnoreCase) ||
                fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_HydraulicGrade"], StringComparison.InvariantCultureIgnoreCase) ||
                fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Pressure"], StringComparison.InvariantCultureIgnoreCase))
            {
                return DataIntegrationSupportNamespace.SupportLibrary.StringIDArrayToIntList(Reader.NodeIDs, 100000000);
            }
            else if (fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Flow"], StringComparison.InvariantCultureIgnoreCase) ||
                     fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Headloss"], StringComparison.InvariantCultureIgnoreCase) ||
                     fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Setting"], StringComparison.InvariantCultureIgnoreCase) ||
                     fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Status"], StringComparison.InvariantCultureIgnoreCase) ||
                     fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Velocity"], StringComparison.InvariantCultureIgnoreCase))
            {
                return DataIntegrationSupportNamespace.SupportLibrary.StringIDArrayToIntList(Reader.LinkIDs, 100000000);
            }
            else if (fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Level"], StringComparison.InvariantCultureIgnoreCase))
            {
                return DataIntegrationSupportNamespace.SupportLibrary.StringIDArrayToIntList(Reader.TankIDs, 100000000);
            }
            else if (fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_PumpHead"], StringComparison.InvariantCultureIgnoreCase))
            {
                return DataIntegrationSupportNamespace.SupportLibrary.StringIDArrayToIntList(Reader.PumpIDs, 100000000);
            }
            else if (fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Quality"], StringComparison.InvariantCultureIgnoreCase))
            {
                // Quality covers both nodes and links, so both lists are converted and merged by
                // CombineIntLists. There are no separate NodeQuality or LinkQuality names in this
                // exchanger.
                IList<int> nodeIDs = DataIntegrationSupportNamespace.SupportLibrary.StringIDArrayToIntList(Reader.NodeIDs, 100000000);
                IList<int> linkIDs = DataIntegrationSupportNamespace.SupportLibrary.StringIDArrayToIntList(Reader.LinkIDs, 100000000);

                return DataIntegrationSupportNamespace.SupportLibrary.CombineIntLists(nodeIDs, linkIDs);
            }

            // An unmatched name gives an empty list, never null.
            return new List<int>();
        }
        
        /// <summary>
        /// Classifies an identifier by membership tests only, in the order pump, tank, node, link,
        /// so an ID held in several lists takes the first kind that holds it. There is no
        /// first-entry shortcut here, so an ID listed as both node and link always resolves to
        /// Node.
        /// </summary>
        private ElementType GetElementType(Object elementIdentifier)
        {
            String elementID = elementIdentifier.ToString();

            if (Reader.PumpIDExists(elementID))
            {
                return ElementType.Pump;
            }
            else if (Reader.TankIDExists(elementID))
            {
                return ElementType.Tank;
            }
            else if (Reader.NodeIDExists(elementID))
            {
                return ElementType.Node;
            }
            else if (Reader.LinkIDExists(elementID))
            {
                return ElementType.Link;
            }
            // Reached when no list holds the ID; NewDataExchangeItem logs it and returns null.
            return ElementType.Unknown;
        }




// ==================================================================
// endregion
// ==================================================================




// ==================================================================
// region Properties
// ==================================================================

        override public String SourceFileInvalidPathMessageKey { get { return "hdiw_LogMessage_PressureOutputFileInvalidPath"; } }
        override public String SourceFileMissingPathMessageKey { get { return "hdiw_LogMessage_PressureOutputFileMissing"; } }

        override public String DataExchangerTitle { get { return Syrofen.Support.Support.TextManager.Current["hdiw_OutFileToCSVDataExchangerTitle"]; } }
        override public Version DataExchangerVersion { get { return new Version(1, 0, 4, 0); } }
        override public String DataExchangerCopyright { get { return Syrofen.Support.Support.TextManager.Current["hdiw_OutFileToCSVDataExchangerCopyright"]; } }
        

        /// <summary>
        /// Creates the reader on first access and keeps it in m_reader. Every override and every
        /// item built by NewDataExchangeItem uses this same instance.
        /// </summary>
        private PressureResultsReader Reader
        { 
            get 
            { 
                if (m_reader == null)
                {
                    m_reader = new PressureResultsReader();
                }
                return m_reader;
            } 
        }

// ==================================================================
// endregion
// ==================================================================
    }
}
