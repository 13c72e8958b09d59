/*
 * Supplies a results exchanger that writes results for all elements of one kind at once to CSV,
 * reading from a pressure results file. The overrides open and close a results reader on the
 * source file path. They hand over its time steps and start time, and map a field name to the
 * element IDs that carry that field. They also build one all-items exchange object for each
 * element identifier. Every override and every exchange object it builds uses the same lazily
 * created reader, so all of them read one open file.
 */
using System;

using Syrofen.Support.OOP;
using Syrofen.Support.OOP.Logging;
using Syrofen.Support.OOP.Configuration;
using Syrofen.Support.OOP.FileSystem;
using Syrofen.Support.Units;
using Syrofen.Support.User;
using Syrofen.Support.Support;

using Syrofen.Calculations.Pressure.ResultsReader;

using DataIntegrationSupportNamespace = Syrofen.DataIntegration.Support;
using ToCSVNamespace = Syrofen.DataIntegration.Water.ToCSV;

namespace Syrofen.DataIntegration.Water.PressureResults.OutFile.ToCSV
{
    /// <summary>
    /// The element-type check and the field-to-ID mapping here both come straight from the reader's
    /// ID lists; no other lookup is used to decide what an identifier is.
    /// </summary>
    public class OutFileAllItemsToCSVDataExchanger : Water.ToCSV.ResultsFileAllItemsToCSVDataExchangerBase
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

        public OutFileAllItemsToCSVDataExchanger()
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
            // NewDataExchangeAllItems casts the context it receives to
            // SimulationResultsDataExchangeContextBase and reads FieldName from it.
            return new Syrofen.DataIntegration.Water.ToCSV.SimulationResultsToCSVDataExchangeContext(logger, configurationReader);
        }

        override protected void OpenResultsReader(DataExchangeContextBase dataExchangeContext)
        {
            // The source must be a FilePath: any other type makes this as cast yield null, and
            // GetFullPath then throws a NullReferenceException.
            FilePath resultsFile = dataExchangeContext.DataExchangeSource as FilePath;
            Reader.Open(resultsFile.GetFullPath());
        }

        override protected void CloseResultsReader()
        {
            // Closing does not clear m_reader, so a later OpenResultsReader reuses the same
            // instance rather than creating a new one.
            Reader.Close();
        }

        override protected int[] GetTimeStepsFromReader()
        {
            return Reader.TimeSteps;
        }

        protected override DataExchangeAllItemsBase NewDataExchangeAllItems(object elementIdentifier, DataExchangeContextBase dataExchangeContext)
        {
            // This is an as cast, so a context of another type becomes null here and is passed to
            // the item constructors as null.
            SimulationResultsDataExchangeContextBase simulationResultsDataExchangeContext = 
                dataExchangeContext as SimulationResultsDataExchangeContextBase;

            // Stays null for an unknown element type, so the support check below is skipped and
            // null is returned.
            OutFileDataExchangeAllItemsBase outFileDataExchangeItem = null;
            
            // check elementID's type before figuring out what a valid field is...
            ElementType elementType = GetElementType(elementIdentifier);

            // Each element kind gets its own all-items class, all built on the same logger,
            // context and shared reader.
            switch (elementType)
            {
                case ElementType.Node:
                    outFileDataExchangeItem = new OutFileDataExchangeAllNodes(Logger, simulationResultsDataExchangeContext, Reader);
                    break;
                case ElementType.Link:
                    outFileDataExchangeItem = new OutFileDataExchangeAllLinks(Logger, simulationResultsDataExchangeContext, Reader);
                    break;
                case ElementType.Pump:
                    outFileDataExchangeItem = new OutFileDataExchangeAllPumps(Logger, simulationResultsDataExchangeContext, Reader);
                    break;
                case ElementType.Tank:
                    outFileDataExchangeItem = new OutFileDataExchangeAllTanks(Logger, simulationResultsDataExchangeContext, Reader);
                    break;
                default:
                    // An unknown identifier is only logged, and only when a logger is set; it
                    // causes no exception.
                    if (Logger != null)
                    {  Logger.WriteMessage(OutputLevel.Verbose, TextManager.Current["hdiw_LogMessage_UnknownElement", elementIdentifier.ToString()]);  }
                    break;
            }
            
            // confirm that the valid type supports the current result field...
            if (outFileDataExchangeItem != null &&
                outFileDataExchangeItem.GetSupportsResultField() == false)
            {
                // simulation results doesn't have a valid field for the element type...
                if (Logger != null)
                {   Logger.WriteMessage(OutputLevel.Verbose, TextManager.Current["hdiw_LogMessage_UnknownResultsField", simulationResultsDataExchangeContext.FieldName, elementIdentifier.ToString()]);  }
                // Null means nothing is exported for this identifier. An item is returned only
                // when its kind is known and it supports the context's field.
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
        /// Compares against localized resource text with InvariantCultureIgnoreCase, so a name
        /// differing only in letter case still matches. Demand, HydraulicGrade, Pressure and
        /// NodeQuality give node IDs. Flow, Headloss, Setting, Status, Velocity and LinkQuality
        /// give link IDs. Level gives tank IDs and PumpHead gives pump IDs.
        /// </summary>
        override protected String[] GetElementIDsForFieldName(String fieldName)
        {
            // special case for mapping general field names into specific
            // simulation results subkey field names...
            if (fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Demand"], StringComparison.InvariantCultureIgnoreCase) ||
                fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_HydraulicGrade"], StringComparison.InvariantCultureIgnoreCase) ||
                fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Pressure"], StringComparison.InvariantCultureIgnoreCase) ||
                fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_NodeQuality"], StringComparison.InvariantCultureIgnoreCase))
            {
                return Reader.NodeIDs;
            }
            else if (fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Flow"], StringComparison.InvariantCultureIgnoreCase) ||
                     fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Headloss"], StringComparison.InvariantCultureIgnoreCase) ||
                     fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Setting"], StringComparison.InvariantCultureIgnoreCase) ||
                     fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Status"], StringComparison.InvariantCultureIgnoreCase) ||
                     fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Velocity"], StringComparison.InvariantCultureIgnoreCase) ||
                     fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_LinkQuality"], StringComparison.InvariantCultureIgnoreCase))
            {
                return Reader.LinkIDs;
            }
            else if (fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_Level"], StringComparison.InvariantCultureIgnoreCase))
            {
                return Reader.TankIDs;
            }
            else if (fieldName.Equals(Syrofen.Support.Support.TextManager.Current["hdiw_FieldName_PumpHead"], StringComparison.InvariantCultureIgnoreCase))
            {
                return Reader.PumpIDs;
            }
            // A name matching none of the resource texts yields an empty array, not null.
            return new String[0];
        }


        /// <summary>
        /// Classifies an identifier by its string form. Pumps are tried first, then tanks, then
        /// nodes and links, so an ID held in several lists takes the first kind tried. Each kind's
        /// first entry is compared directly before the Exists call is used. Both the first-node and
        /// first-link comparisons come before NodeIDExists, so an ID equal to LinkIDs[0] that also
        /// appears further on in NodeIDs resolves to Link.
        /// </summary>
        private ElementType GetElementType(Object elementIdentifier)
        {
            String elementID = elementIdentifier.ToString();

            // The Length guard keeps index 0 from throwing on an empty list. String == compares by
            // value and is case-sensitive.
            if (Reader.PumpIDs.Length > 0 && Reader.PumpIDs[0] == elementID)
            {
                return ElementType.Pump;
            }
            else if (Reader.PumpIDExists(elementID))
            {
                return ElementType.Pump;
            }
            else if (Reader.TankIDs.Length > 0 && Reader.TankIDs[0] == elementID)
            {
                return ElementType.Tank;
            }
            else if (Reader.TankIDExists(elementID))
            {
                return ElementType.Tank;
            }
            else if (Reader.NodeIDs.Length > 0 && Reader.NodeIDs[0] == elementID)
            {
                return ElementType.Node;
            }
            else if (Reader.LinkIDs.Length > 0 && Reader.LinkIDs[0] == elementID)
            {
                return ElementType.Link;
            }
            else if (Reader.NodeIDExists(elementID))
            {
                return ElementType.Node;
            }
            else if (Reader.LinkIDExists(elementID))
            {
                return ElementType.Link;
            }
            
            
            // Reached when no list holds the ID; NewDataExchangeAllItems then logs the identifier
            // and returns null.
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
        /// Creates the reader on first access and keeps it in m_reader for the exchanger's
        /// lifetime; nothing here sets it back to null.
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
