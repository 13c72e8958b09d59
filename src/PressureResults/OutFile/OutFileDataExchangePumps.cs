/*
 * Adds a pump head field on top of the link exchangers, for all pumps at once and for a single
 * pump. Head is computed, not read: it is the hydraulic grade at the link's tail node minus the
 * grade at its head node at the requested time. When the raw status at that time maps to Off, the
 * head is zero instead. Any other field falls through to the link base class. Both classes convert
 * the reader's raw status number into a private PumpStatus using the same comparisons.
 */
using Syrofen.Calculations.Pressure.Domain;
using Syrofen.Calculations.Pressure.ResultsReader;
using Syrofen.Domain;
using Syrofen.Support.OOP.Logging;

namespace Syrofen.DataIntegration.Water.PressureResults.OutFile
{
    /// <summary>
    /// This class retrieves data for all pumps from the .out file as needed by the framework core.
    /// </summary>
    public class OutFileDataExchangeAllPumps : OutFileDataExchangeAllLinks
    {
        #region Fields
        /// <summary>
        /// Starts empty, so the first pump head request loads the IDs from the reader. The order of
        /// this array is the order of the returned heads. If the reader reports no pumps, it is
        /// asked again on every call.
        /// </summary>
        private string[] pumpIDs = new string[0];

        /// <summary>
        /// PumpStatuses are an OutFile-specific list of statuses. They should not be mistaken for model statuses stored within
        /// a .wtg model file.
        /// </summary>
        private enum PumpStatus
        {
            /// <summary>
            /// GetPumpStatus assigns these members through explicit comparisons on the raw status
            /// value, not by casting, so a member's integer is not the raw code it came from.
            /// </summary>
            CannotDeliverFlow = 1,
            CannotDeliverHead = 2,
            Off = 3,
            On = 4
        }
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the OutFileDataExchangeAllPumps class.
        /// </summary>
        public OutFileDataExchangeAllPumps(ActionLogger logger, SimulationResultsDataExchangeContextBase dataExchangeContext, PressureResultsReader reader)
            : base(logger, dataExchangeContext, reader)
        {
        }
        #endregion

        #region Methods
        /// <summary>
        /// Pump head is checked first; otherwise the six link fields of the base class apply.
        /// </summary>
        public override bool GetSupportsResultField()
        {
            return GetIsAssociatedField("hdiw_FieldName_PumpHead") ||
                base.GetSupportsResultField();
        }

        protected override double[] GetValuesForTimeImpl(int timeInSeconds)
        {
            if(GetIsAssociatedField("hdiw_FieldName_PumpHead"))
            {
                if(pumpIDs.Length == 0)
                {
                    pumpIDs = Reader.PumpIDs;
                }

                // One result per pump ID, filled in ID order.
                double[] pumpHeads = new double[pumpIDs.Length];
                for(int i = 0; i < pumpHeads.Length; ++i)
                {
                    string pumpID = pumpIDs[i];

                    // Only Off gives zero head. On, CannotDeliverHead and CannotDeliverFlow all
                    // continue to the grade difference.
                    if (GetPumpStatus(timeInSeconds, pumpID) == PumpStatus.Off)
                    {
                        pumpHeads[i] = 0.0D;
                        continue;
                    }

                    string upstreamNodeID = Reader.GetHeadNodeID(pumpID);
                    string downstreamNodeID = Reader.GetTailNodeID(pumpID);

                    // Tail grade minus head grade: with 120 at the tail node and 80 at the head
                    // node, the pump head is 40.
                    pumpHeads[i] = Reader.GetHydraulicGrade(downstreamNodeID, timeInSeconds) - Reader.GetHydraulicGrade(upstreamNodeID, timeInSeconds);
                }

                return pumpHeads;
            }
            else
            {
                // Any other field is resolved by the all-links class.
                return base.GetValuesForTimeImpl(timeInSeconds);
            }
        }
        
        /// <summary>
        /// Maps the reader's status for the pump at that time using exact double comparisons. A
        /// value of 3 or 4 gives On, 1 or 2 gives Off, 0 gives CannotDeliverHead and 5 gives
        /// CannotDeliverFlow. Any other value, such as 2.5 or NaN, gives Off.
        /// </summary>
        private PumpStatus GetPumpStatus(int timeInSeconds, string pumpID)
        {
            double pumpStatus = Reader.GetStatus(pumpID, timeInSeconds);

            if(pumpStatus == 3.0D || pumpStatus == 4.0D)
            {
                return PumpStatus.On;
            }
            else if(pumpStatus == 2.0D || pumpStatus == 1.0D)
            {
                return PumpStatus.Off;
            }
            else if(pumpStatus == 0.0D)
            {
                return PumpStatus.CannotDeliverHead;
            }
            else if(pumpStatus == 5.0D)
            {
                return PumpStatus.CannotDeliverFlow;
            }
            else
            {
                return PumpStatus.Off;
            }
        }
        #endregion
    }

    /// <summary>
    /// This class retrieves data for a specific pump from the .out file as needed by the framework core.
    /// </summary>
    public class OutFileDataExchangePump : OutFileDataExchangeLink
    {
        /// <summary>
        /// PumpStatuses are an OutFile-specific list of statuses. They should not be mistaken for model statuses stored within
        /// a .wtg model file.
        /// </summary>
        private enum PumpStatus
        {
            /// <summary>
            /// Same member values as the all-pumps enum; GetPumpStatus below maps raw codes to them
            /// by comparison.
            /// </summary>
            CannotDeliverFlow = 1,
            CannotDeliverHead = 2,
            Off = 3,
            On = 4
        }

        #region Construction
        /// <summary>
        /// Initializes a new instance of the OutFileDataExchangePump class.
        /// </summary>
        /// <param name="elementIdentifier">The element identifier.</param>
        public OutFileDataExchangePump(ActionLogger logger, object elementIdentifier, SimulationResultsDataExchangeContextBase dataExchangeContext, PressureResultsReader reader)
            : base(logger, elementIdentifier, dataExchangeContext, reader)
        {
        }
        #endregion

        #region Methods
        public override bool GetSupportsResultField()
        {
            return GetIsAssociatedField("hdiw_FieldName_PumpHead") ||
                base.GetSupportsResultField();
        }

        protected override double GetValueForTimeImpl(int timeInSeconds)
        {
            if(GetIsAssociatedField("hdiw_FieldName_PumpHead"))
            {
                // An Off status returns zero before any node IDs are read.
                if(GetPumpStatus(timeInSeconds) == PumpStatus.Off)
                {
                    return 0.0D;
                }

                string upstreamNodeID = Reader.GetHeadNodeID(PressureResultsID);
                string downstreamNodeID = Reader.GetTailNodeID(PressureResultsID);

                // Head is the grade gained across the pump: for grades of 95 at the tail node and
                // 60 at the head node, this returns 35.
                return Reader.GetHydraulicGrade(downstreamNodeID, timeInSeconds) - Reader.GetHydraulicGrade(upstreamNodeID, timeInSeconds);
            }
            else
            {
                return base.GetValueForTimeImpl(timeInSeconds);
            }
        }

        /// <summary>
        /// Same mapping as the all-pumps version, applied to this element's cached ID.
        /// </summary>
        private PumpStatus GetPumpStatus(int timeInSeconds)
        {
            double pumpStatus = Reader.GetStatus(PressureResultsID, timeInSeconds);

            if(pumpStatus == 3.0D || pumpStatus == 4.0D)
            {
                return PumpStatus.On;
            }
            else if(pumpStatus == 2.0D || pumpStatus == 1.0D)
            {
                return PumpStatus.Off;
            }
            else if(pumpStatus == 0.0D)
            {
                return PumpStatus.CannotDeliverHead;
            }
            else if(pumpStatus == 5.0D)
            {
                return PumpStatus.CannotDeliverFlow;
            }
            else
            {
                return PumpStatus.Off;
            }
        }
        #endregion
    }
}
