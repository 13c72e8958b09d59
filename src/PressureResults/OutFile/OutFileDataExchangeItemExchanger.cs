/*
 * Supplies values for one link or one node of the results at a given time in seconds. A shared
 * abstract base keeps the reader, turns the element identifier into the string ID the reader
 * expects, and matches the context's field name against localized field-name keys. The link and
 * node subclasses check their keys in a fixed order. They do this both in GetSupportsResultField
 * and when choosing which reader getter to call with that ID. A field that matches none of the
 * keys returns NaN.
 */
using System;

using Syrofen.Calculations.Pressure.Domain;
using Syrofen.Calculations.Pressure.ResultsReader;
using Syrofen.Domain;
using Syrofen.Support.OOP.Logging;
using Syrofen.Support.Support;

namespace Syrofen.DataIntegration.Water.PressureResults.OutFile
{
    /// <summary>
    /// A base class for all OutFileDataExchange<ONE ITEM TYPE>s. E.g. OutFileDataExchangeLink, OutFileDataExchangeNode, etc.
    /// </summary>
    public abstract class OutFileDataExchangeItemBase : SimulationResultsDataExchangeItemBase
    {
        /// <summary>
        /// Lazily built string form of ElementIdentifier; null until PressureResultsID is first
        /// read.
        /// </summary>
        private string m_pressureResultsID;
        /// <summary>
        /// Cache for the reader's time steps, filled on the first read of TimeSteps.
        /// </summary>
        private int[] m_timeSteps;

        #region Construction
        /// <summary>
        /// Initializes a new instance of the OutFileDataExchangeItemBase class.
        /// </summary>
        /// <param name="elementIdentifier">The element identifier.</param>
        public OutFileDataExchangeItemBase(ActionLogger logger, object elementIdentifier, SimulationResultsDataExchangeContextBase dataExchangeContext, PressureResultsReader reader)
            : base(logger, elementIdentifier, dataExchangeContext)
        {
            // Stored once; the private setter keeps subclasses from swapping the reader.
            Reader = reader;
        }
        #endregion

        #region Methods
        public abstract bool GetSupportsResultField();

        /// <summary>
        /// Compares the context's field name with the text TextManager.Current holds for the key,
        /// ignoring case under the invariant culture. The context must be a
        /// UnitizedFieldDataExchangeContextBase or the cast throws, and a null field name throws on
        /// Equals.
        /// </summary>
        protected bool GetIsAssociatedField(string outFileFieldNameKey)
        {
            string fieldName = ((UnitizedFieldDataExchangeContextBase)DataExchangeContext).FieldName;
            return fieldName.Equals(TextManager.Current[outFileFieldNameKey], StringComparison.InvariantCultureIgnoreCase);
        }
        #endregion

        #region Properties
        public string PressureResultsID
        {
            get 
            {
                // ToString runs only on the first access, and the string is reused by every later
                // reader call. A null ElementIdentifier throws here. For an identifier of 42, the
                // reader is asked about "42".
                if(m_pressureResultsID == null)
                {
                    m_pressureResultsID = ElementIdentifier.ToString();
                }

                return m_pressureResultsID; 
            }
        }

        protected PressureResultsReader Reader
        {
            get;
            private set;
        }

        private int[] TimeSteps
        {
            get
            {
                // Fetched from the reader once; a null result leaves the cache empty, so the
                // reader is asked again next time.
                if(m_timeSteps == null)
                {
                    m_timeSteps = Reader.TimeSteps;
                }

                return m_timeSteps;
            }
        }
        #endregion
    }

    /// <summary>
    /// This class retrieves data for a specific link from the .out file as needed by the framework core.
    /// </summary>
    public class OutFileDataExchangeLink : OutFileDataExchangeItemBase
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the OutFileDataExchangeLink class.
        /// </summary>
        /// <param name="elementIdentifier">The element identifier.</param>
        public OutFileDataExchangeLink(ActionLogger logger, object elementIdentifier, SimulationResultsDataExchangeContextBase dataExchangeContext, PressureResultsReader reader)
            : base(logger, elementIdentifier, dataExchangeContext, reader)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Single-link keys. The quality key here is hdiw_FieldName_Quality, the same key the node
        /// class uses.
        /// </summary>
        public override bool GetSupportsResultField()
        {
            return GetIsAssociatedField("hdiw_FieldName_Flow") ||
                GetIsAssociatedField("hdiw_FieldName_Velocity") ||
                GetIsAssociatedField("hdiw_FieldName_Headloss") ||
                GetIsAssociatedField("hdiw_FieldName_Setting") ||
                GetIsAssociatedField("hdiw_FieldName_Status") ||
                GetIsAssociatedField("hdiw_FieldName_Quality");
        }

        /// <summary>
        /// Each call re-resolves the field and passes the cached ID and the time to the first
        /// matching per-link getter.
        /// </summary>
        protected override double GetValueForTimeImpl(int timeInSeconds)
        {
            if(GetIsAssociatedField("hdiw_FieldName_Flow"))
            {
                return Reader.GetFlow(PressureResultsID, timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_Velocity"))
            {
                return Reader.GetVelocity(PressureResultsID, timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_Headloss"))
            {
                return Reader.GetHeadloss(PressureResultsID, timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_Setting"))
            {
                return Reader.GetSetting(PressureResultsID, timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_Status"))
            {
                return Reader.GetStatus(PressureResultsID, timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_Quality"))
            {
                return Reader.GetAverageWaterQuality(PressureResultsID, timeInSeconds);
            }
            else
            {
                // Fields not in the list above give NaN rather than an exception.
                return double.NaN;
            }
        }
        #endregion
    }

    /// <summary>
    /// This class retrieves data for a specific node from the .out file as needed by the framework core.
    /// </summary>
    public class OutFileDataExchangeNode : OutFileDataExchangeItemBase
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the OutFileDataExchangeNode class.
        /// </summary>
        /// <param name="elementIdentifier">The element identifier.</param>
        public OutFileDataExchangeNode(ActionLogger logger, object elementIdentifier, SimulationResultsDataExchangeContextBase dataExchangeContext, PressureResultsReader reader)
            : base(logger, elementIdentifier, dataExchangeContext, reader)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Node keys are checked in the same order as in GetValueForTimeImpl, so a field reported
        /// as supported always reaches a getter.
        /// </summary>
        public override bool GetSupportsResultField()
        {
            return GetIsAssociatedField("hdiw_FieldName_Pressure") ||
                GetIsAssociatedField("hdiw_FieldName_HydraulicGrade") ||
                GetIsAssociatedField("hdiw_FieldName_Demand") ||
                GetIsAssociatedField("hdiw_FieldName_Quality");
        }

        /// <summary>
        /// Same dispatch as for links, using the node getters and the cached ID.
        /// </summary>
        protected override double GetValueForTimeImpl(int timeInSeconds)
        {
            if(GetIsAssociatedField("hdiw_FieldName_Pressure"))
            {
                return Reader.GetPressure(PressureResultsID, timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_HydraulicGrade"))
            {
                return Reader.GetHydraulicGrade(PressureResultsID, timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_Demand"))
            {
                return Reader.GetDemand(PressureResultsID, timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_Quality"))
            {
                return Reader.GetWaterQuality(PressureResultsID, timeInSeconds);
            }
            else
            {
                return double.NaN;
            }
        }
        #endregion
    }
}
