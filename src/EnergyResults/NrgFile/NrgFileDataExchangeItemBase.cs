using System;
using System.Collections.Generic;
using Syrofen.Calculations.EnergyCost.ResultsReader;
using Syrofen.Support.OOP.Logging;
using Syrofen.Support.Support;
using Syrofen.DataIntegration.Water.ToCSV;

namespace Syrofen.DataIntegration.Water.EnergyResults.NrgFile
{
  /// <summary>
  /// Base for one energy element read per time step; the element identifier is the energy cost ID,
  /// and each subclass maps the context's field name to one reader call.
  /// </summary>
  public abstract class NrgFileDataExchangeItemBase : SimulationResultsDataExchangeItemBase
  {
    public NrgFileDataExchangeItemBase(ActionLogger logger,
                                   object elementIdentifier,
                                   SimulationResultsDataExchangeContextBase dataExchangeContext,
                                   EnergyCostResultReader reader)
      : base(logger, elementIdentifier, dataExchangeContext)
    {
      Reader = reader;
    }

    public int EnergyCostsID
    {
      // The identifier must be a boxed int, or this cast throws InvalidCastException.
      get { return (int) ElementIdentifier; }
    }
    
    protected EnergyCostResultReader Reader { get; private set; }

    /// <summary>
    /// Subclasses return true only for field names they can read, so the exchanger can drop
    /// unsupported element and field pairs before any value is read.
    /// </summary>
    public abstract bool GetSupportsResultField();

    protected bool GetIsAssociatedField(string nrgFileFieldNameKey)
    {
      // Compares the context's field name with the localized text for the key, ignoring case, so
      // the match follows the current language resources.
      return DataExchangeContext.FieldName.Equals(TextManager.Current[nrgFileFieldNameKey], StringComparison.InvariantCultureIgnoreCase);
    }

    #region Private variables
    #region Characteristics, State and Life Cycle 

    /// <summary>
    /// The energy cost time steps.
    /// </summary>
    private int[] m_timeSteps;

    /// <summary>
    /// The time step indices, keyed by their corresponding time in seconds.
    /// </summary>
    private IDictionary<int, int> m_timeInSecondsToTimeStepIndexMap;

    /// <summary>
    /// Gets the energy cost time steps.
    /// </summary>
    /// <value>The energy cost time steps.</value>
    private int[] TimeSteps
    {
      get
      {
        if (m_timeSteps == null)
        {
          // Read once from the reader and cached for the life of the item.
          m_timeSteps = GetEnergyCostsTimeSteps();
        }

        return m_timeSteps;
      }
    }

    /// <summary>
    /// Gets the time step indices, keyed by their corresponding time in seconds.
    /// </summary>
    /// <returns>A dictionary of time step indices, keyed by their corresponding time in seconds.</returns>
    private IDictionary<int, int> TimeInSecondsToTimeStepIndexMap
    {
      get
      {
        if (m_timeInSecondsToTimeStepIndexMap == null)
        {
          m_timeInSecondsToTimeStepIndexMap = new Dictionary<int, int>(TimeSteps.Length);
          for(var i = 0; i < TimeSteps.Length; i++)
          {
            // Add throws on a duplicate key, so two time steps that round to the same second fail
            // here.
            m_timeInSecondsToTimeStepIndexMap.Add(TimeSteps[i], i);
          }
        }

        return m_timeInSecondsToTimeStepIndexMap;
      }
    }
    #endregion
    #endregion //Private Variables

    protected int GetTimeStepIndex(int timeInSeconds)
    {
      // Throws KeyNotFoundException for a time that is not an exact energy time step; there is no
      // nearest-step fallback.
      return TimeInSecondsToTimeStepIndexMap[timeInSeconds];
    }

    /// <summary>
    /// Gets the energy cost timesteps.
    /// </summary>
    /// <returns>The timesteps.</returns>
    private int[] GetEnergyCostsTimeSteps()
    {
      double[] doubleTimeSteps = Reader.GetTimesteps();
      var intTimeSteps = new int[doubleTimeSteps.Length];

      for (int i = 0; i < doubleTimeSteps.Length; i++)
      {
        // Convert.ToInt32 rounds to nearest with ties to even, so 1800.4 becomes 1800 and 2.5
        // becomes 2; values beyond the int range throw OverflowException.
        intTimeSteps[i] = System.Convert.ToInt32(doubleTimeSteps[i]);
      }

      return intTimeSteps;
    }
  }
}
