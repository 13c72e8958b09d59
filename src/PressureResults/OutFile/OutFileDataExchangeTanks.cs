/*
 * Adds a tank level field to the node exchangers, for all tanks at once and for a single tank.
 * Level is derived as the tank node's hydraulic grade at the requested time minus its elevation.
 * Every other field is passed to the node base class.
 */
using Syrofen.Calculations.Pressure.Domain;
using Syrofen.Calculations.Pressure.ResultsReader;
using Syrofen.Domain;
using Syrofen.Support.OOP.Logging;

namespace Syrofen.DataIntegration.Water.PressureResults.OutFile
{
    /// <summary>
    /// This class retrieves data for all tanks from the .out file as needed by the framework core.
    /// </summary>
    public class OutFileDataExchangeAllTanks : OutFileDataExchangeAllNodes
    {
        #region Fields
        /// <summary>
        /// Empty until the first level request loads the tank IDs. The result array follows this
        /// order, and an empty list from the reader is fetched again on each call.
        /// </summary>
        private string[] tankIDs = new string[0];
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the OutFileDataExchangeAllTanks class.
        /// </summary>
        public OutFileDataExchangeAllTanks(ActionLogger logger, SimulationResultsDataExchangeContextBase dataExchangeContext, PressureResultsReader reader)
            : base(logger, dataExchangeContext, reader)
        {
        }
        #endregion

        #region Methods
        public override bool GetSupportsResultField()
        {
            // Level is tested before the base node keys.
            if(GetIsAssociatedField("hdiw_FieldName_Level"))
            {
                return true;
            }
            else
            {
                return base.GetSupportsResultField();
            }
        }

        protected override double[] GetValuesForTimeImpl(int timeInSeconds)
        {
            if(GetIsAssociatedField("hdiw_FieldName_Level"))
            {
                if(tankIDs.Length == 0)
                {
                    tankIDs = Reader.TankIDs;
                }

                // One level per tank ID, in the order of tankIDs.
                double[] tankLevels = new double[tankIDs.Length];
                for(int i = 0; i < tankLevels.Length; ++i)
                {
                    string tankID = tankIDs[i];

                    // Grade minus elevation: a grade of 150 over an elevation of 100 gives a level
                    // of 50.
                    tankLevels[i] = Reader.GetHydraulicGrade(tankID, timeInSeconds) - Reader.GetElevationForNode(tankID);
                }

                return tankLevels;
            }
            else
            {
                return base.GetValuesForTimeImpl(timeInSeconds);
            }
        }
        #endregion
    }

    /// <summary>
    /// This class retrieves data for a specific tank from the .out file as needed by the framework core.
    /// </summary>
    public class OutFileDataExchangeTank : OutFileDataExchangeNode
    {
        #region Construction
        /// <summary>
        /// Initializes a new instance of the OutFileDataExchangeTank class.
        /// </summary>
        /// <param name="elementIdentifier">The element identifier.</param>
        public OutFileDataExchangeTank(ActionLogger logger, object elementIdentifier, SimulationResultsDataExchangeContextBase dataExchangeContext, PressureResultsReader reader)
            : base(logger, elementIdentifier, dataExchangeContext, reader)
        {
        }
        #endregion

        #region Methods
        public override bool GetSupportsResultField()
        {
            if(GetIsAssociatedField("hdiw_FieldName_Level"))
            {
                return true;
            }
            else
            {
                return base.GetSupportsResultField();
            }
        }

        protected override double GetValueForTimeImpl(int timeInSeconds)
        {
            if(GetIsAssociatedField("hdiw_FieldName_Level"))
            {
                // Same derivation for one tank, using its cached ID. Unlike pump head, there is no
                // status check, so a level is always computed.
                return Reader.GetHydraulicGrade(PressureResultsID, timeInSeconds) - Reader.GetElevationForNode(PressureResultsID);
            }
            else
            {
                return base.GetValueForTimeImpl(timeInSeconds);
            }
        }
        #endregion
    }
}
