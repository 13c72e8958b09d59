/*
 * Turns the results reader's whole-network arrays into values for the exchange framework, one
 * field at a time. A shared abstract base stores the reader and decides whether the context's
 * field name matches a localized field-name key. The link and node subclasses check a fixed list
 * of keys in order. They use that list both to report whether the field is supported and to pick
 * which reader method fills the array for a given time in seconds. A field that matches no key
 * yields a one-element NaN array.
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
    /// A base class for all OutFileDataExchange<ITEM TYPE>s. E.g. OutFileDataExchangeAllNodes, OutFileDataExchangeAllTanks, etc.
    /// </summary>
    public abstract class OutFileDataExchangeAllItemsBase : SimulationResultsDataExchangeAllItemsBase
    {
        /// <summary>
        /// Cache for the reader's time steps, filled on the first read of TimeSteps; null means not
        /// yet fetched.
        /// </summary>
        private int[] m_timeSteps;

        #region Construction
        /// <summary>
        /// Initializes a new instance of the OutFileDataExchangeAllItemsBase class.
        /// </summary>
        public OutFileDataExchangeAllItemsBase(ActionLogger logger, SimulationResultsDataExchangeContextBase dataExchangeContext, PressureResultsReader reader)
            : base(logger, dataExchangeContext)
        {
            // The reader is set once here. The setter is private, so subclasses can read it but
            // never replace it.
            Reader = reader;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Subclasses report whether they can supply the context's field. The shown subclasses use
        /// the same keys, in the same order, as their GetValuesForTimeImpl.
        /// </summary>
        public abstract bool GetSupportsResultField();

        /// <summary>
        /// Looks up the localized display name for the key through TextManager.Current and compares
        /// it with the context's field name, ignoring case under the invariant culture, so "Flow"
        /// and "FLOW" both match. The context must be a UnitizedFieldDataExchangeContextBase or the
        /// cast throws, and a null field name throws on Equals.
        /// </summary>
        protected bool GetIsAssociatedField(string outFileFieldNameKey)
        {
            string fieldName = ((UnitizedFieldDataExchangeContextBase)DataExchangeContext).FieldName;
            return fieldName.Equals(TextManager.Current[outFileFieldNameKey], StringComparison.InvariantCultureIgnoreCase);
        }
        #endregion

        #region Properties
        protected PressureResultsReader Reader
        {
            get;
            private set;
        }

        private int[] TimeSteps
        {
            get
            {
                // Read from the reader once and reused afterwards; if the reader returns null, the
                // next access asks again.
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
    /// This class retrieves data for all links from the .out file as needed by the framework core.
    /// </summary>
    public class OutFileDataExchangeAllLinks : OutFileDataExchangeAllItemsBase
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the OutFileDataExchangeAllLinks class.
        /// </summary>
        public OutFileDataExchangeAllLinks(ActionLogger logger, SimulationResultsDataExchangeContextBase dataExchangeContext, PressureResultsReader reader)
            : base(logger, dataExchangeContext, reader)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// True when the field name matches any of the six link keys; evaluation stops at the first
        /// match.
        /// </summary>
        public override bool GetSupportsResultField()
        {
            return GetIsAssociatedField("hdiw_FieldName_Flow") ||
                GetIsAssociatedField("hdiw_FieldName_Velocity") ||
                GetIsAssociatedField("hdiw_FieldName_Headloss") ||
                GetIsAssociatedField("hdiw_FieldName_Setting") ||
                GetIsAssociatedField("hdiw_FieldName_Status") ||
                GetIsAssociatedField("hdiw_FieldName_LinkQuality");
        }

        /// <summary>
        /// Resolves the field again on every call and returns the array from the first matching
        /// reader getter. The order of the checks only matters if two keys resolve to the same
        /// text.
        /// </summary>
        protected override double[] GetValuesForTimeImpl(int timeInSeconds)
        {
            if(GetIsAssociatedField("hdiw_FieldName_Flow"))
            {
                return Reader.GetFlowsForAllLinks(timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_Velocity"))
            {
                return Reader.GetVelocitiesForAllLinks(timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_Headloss"))
            {
                return Reader.GetHeadlossesForAllLinks(timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_Setting"))
            {
                return Reader.GetSettingsForAllLinks(timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_Status"))
            {
                return Reader.GetStatusesForAllLinks(timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_LinkQuality"))
            {
                return Reader.GetAverageWaterQualitiesForAllLinks(timeInSeconds);
            }
            else
            {
                // An unmatched field gives an array of length one, not one entry per link, so the
                // length cannot be taken as the link count.
                return new double[]{double.NaN};
            }
        }
        #endregion
    }

    /// <summary>
    /// This class retrieves data for all nodes from the .out file as needed by the framework core.
    /// </summary>
    public class OutFileDataExchangeAllNodes : OutFileDataExchangeAllItemsBase
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the OutFileDataExchangeAllNodes class.
        /// </summary>
        public OutFileDataExchangeAllNodes(ActionLogger logger, SimulationResultsDataExchangeContextBase dataExchangeContext, PressureResultsReader reader)
            : base(logger, dataExchangeContext, reader)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Same pattern as the link class, with four node keys, ending at the first match.
        /// </summary>
        public override bool GetSupportsResultField()
        {
            return GetIsAssociatedField("hdiw_FieldName_Pressure") ||
                GetIsAssociatedField("hdiw_FieldName_HydraulicGrade") ||
                GetIsAssociatedField("hdiw_FieldName_Demand") ||
                GetIsAssociatedField("hdiw_FieldName_NodeQuality");
        }

        protected override double[] GetValuesForTimeImpl(int timeInSeconds)
        {
            if(GetIsAssociatedField("hdiw_FieldName_Pressure"))
            {
                return Reader.GetPressuresForAllNodes(timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_HydraulicGrade"))
            {
                return Reader.GetHydraulicGradesForAllNodes(timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_Demand"))
            {
                return Reader.GetDemandsForAllNodes(timeInSeconds);
            }
            else if(GetIsAssociatedField("hdiw_FieldName_NodeQuality"))
            {
                return Reader.GetWaterQualitiesForAllNodes(timeInSeconds);
            }
            else
            {
                // As for links, an unknown field gives a single NaN rather than one NaN per node.
                return new double[]{double.NaN};
            }
        }
        #endregion
    }
}
