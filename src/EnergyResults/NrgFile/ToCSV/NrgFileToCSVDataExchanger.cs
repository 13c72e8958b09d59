/*
 * Exports energy-cost simulation results to CSV by pairing the energy results file with a pressure
 * results file of the same path but the out extension. Before the exchange, the base class checks
 * the energy file and then this class checks that the pressure file exists. The two readers are
 * opened together and closed together. Element IDs and the start time come from the pressure
 * reader, while time steps and values come from the energy reader, which is also handed to every
 * item created. Each ID is classified by probing the energy reader, and an item is kept only for a
 * handled element kind that supports the requested field.
 */
using System;
using System.Collections.Generic;
using Syrofen.DataIntegration.Support;
using Syrofen.DataIntegration.Water.ToCSV;
using Syrofen.Calculations.EnergyCost.ResultsReader;
using Syrofen.Calculations.Pressure.ResultsReader;
using Syrofen.Support.OOP.Configuration;
using Syrofen.Support.OOP.FileSystem;
using Syrofen.Support.OOP.Logging;
using Syrofen.Support.Support;


namespace Syrofen.DataIntegration.Water.EnergyResults.NrgFile.ToCSV
{
  public class NrgFileToCSVDataExchanger : ResultsFileToCSVDataExchangerBase
  {
    /// <summary>
    /// Created on first use by the Reader property and shared with every item, so items can read
    /// from it only while it is open.
    /// </summary>
    private EnergyCostResultReader m_reader;
    /// <summary>
    /// Created on first use; supplies the element IDs, the start time and the pump ID check.
    /// </summary>
    private PressureResultsReader m_pressureReader;

    /// <summary>
    /// Initializes a new instance of the <see cref="NrgFileToCSVDataExchanger"/> class.
    /// </summary>
    public NrgFileToCSVDataExchanger()
    {
    }


    /// <see cref="IDataExchanger.BeforeDoDataExchange(object)"/>
    public override bool BeforeDoDataExchange(object dataExchangeContext)
    {
      // The energy file is checked first, because the pressure file's name is derived from it.
      if(!base.BeforeDoDataExchange(dataExchangeContext))
      {
        return false;
      }

      // Returns false, after logging an error, when the derived pressure file does not exist.
      return ValidatePressureResultsFileName(dataExchangeContext);
    }

    #region DataExchangeToCSVBase implementations

    protected override object NewToCSVDataExchangeContext(ActionLogger logger, IConfigurationReader configurationReader)
    {
      return new SimulationResultsToCSVDataExchangeContext(logger, configurationReader);
    }

    protected override void OpenResultsReader(DataExchangeContextBase dataExchangeContext)
    {
      // Expects the source to be a FilePath. The pressure file is opened from the same path with
      // its extension replaced.
      var dataExchangeSourcePath = dataExchangeContext.DataExchangeSource as FilePath;
      Reader.Open(dataExchangeSourcePath.GetFullPath());
      PressureReader.Open(GetPressureResultsFileName(dataExchangeContext).GetFullPath());
    }

    protected override void CloseResultsReader()
    {
      Reader.Close();
      PressureReader.Close();
    }

    /// <summary>
    /// Convert.ToInt32 rounds each time to the nearest integer, with ties going to the even value,
    /// so 3599.6 becomes 3600 and 1800.5 becomes 1800. The items map times through the same
    /// conversion, so their indices agree with these steps.
    /// </summary>
    protected override int[] GetTimeStepsFromReader()
    {
      double[] doubleTimeSteps = Reader.GetTimesteps();
      var intTimeSteps = new int[doubleTimeSteps.Length];

      for(int i = 0; i < doubleTimeSteps.Length; i++)
      {
        intTimeSteps[i] = Convert.ToInt32(doubleTimeSteps[i]);
      }

      return intTimeSteps;
    }

    protected override DataExchangeItemBase NewDataExchangeItem(object elementIdentifier, DataExchangeContextBase dataExchangeContext)
    {
      var simulationResultsDataExchangeContext = dataExchangeContext as SimulationResultsDataExchangeContextBase;

      NrgFileDataExchangeItemBase dataExchangeItem = null;
      // An element kind without a case here, such as a tank or an unknown ID, gets no item and a
      // warning.
      switch(GetElementType(elementIdentifier, Reader))
      {
        case ElementType.Pump:
          dataExchangeItem = new NrgFileDataExchangePump(Logger, elementIdentifier, simulationResultsDataExchangeContext, Reader);
          break;
        case ElementType.VSPB:
          dataExchangeItem = new NrgFileDataExchangeVSPB(Logger, elementIdentifier, simulationResultsDataExchangeContext, Reader);
          break;
        case ElementType.PumpStation:
          dataExchangeItem = new NrgFileDataExchangePumpStation(Logger, elementIdentifier, simulationResultsDataExchangeContext, Reader);
          break;
        case ElementType.Turbine:
          dataExchangeItem = new NrgFileDataExchangeTurbine(Logger, elementIdentifier, simulationResultsDataExchangeContext, Reader);
          break;
        default:
          if(Logger != null)
          {
            Logger.WriteMessage(OutputLevel.Warning, TextManager.Current["hdiw_LogMessage_UnknownElement", elementIdentifier.ToString()]);
          }

          break;
      }

      // An item is kept only if its kind supports the requested field. Otherwise a warning names
      // the field and the element and null is returned, just as it is for unhandled kinds.
      if(dataExchangeItem != null &&
         !dataExchangeItem.GetSupportsResultField())
      {
        if(Logger != null)
        {
          Logger.WriteMessage(OutputLevel.Warning, TextManager.Current["hdiw_LogMessage_UnknownResultsField", simulationResultsDataExchangeContext.FieldName, elementIdentifier.ToString()]);
        }

        return null;
      }

      return dataExchangeItem;
    }

    protected override long GetStartDateTimeInTicks()
    {
      // The start time comes from the pressure file, not the energy file.
      return PressureReader.StartDateTime;
    }

    protected override string GetElementIdentifierString(DataExchangeItemBase dataExchangeItem)
    {
      return (dataExchangeItem as NrgFileDataExchangeItemBase).EnergyCostsID.ToString();
    }

    /// <summary>
    /// The field name is not used here. The IDs are the node and link IDs listed by the pressure
    /// reader, converted to integers and combined by the support library.
    /// </summary>
    protected override IList<int> GetElementIDsForFieldName(string fieldName)
    {
      IList<int> nodeIDs = SupportLibrary.StringIDArrayToIntList(PressureReader.NodeIDs, 100000000);
      IList<int> linkIDs = SupportLibrary.StringIDArrayToIntList(PressureReader.LinkIDs, 100000000);
      return SupportLibrary.CombineIntLists(nodeIDs, linkIDs);
    }

    #endregion

    #region Private

    /// <summary>
    /// Probes the energy reader at time step index 0 for each kind in a fixed order and returns the
    /// first kind whose value is not NaN, so an ID with results under several kinds takes the
    /// earliest one. A pump must also be known to the pressure reader by the same ID; otherwise
    /// probing continues with VSPB.
    /// </summary>
    private  ElementType GetElementType(object elementIdentifier, EnergyCostResultReader reader)
    {
      var energyElementIdentifier = (int) elementIdentifier;

      if(!double.IsNaN(Reader.GetPumpTimeDetailDischarge(energyElementIdentifier, 0)) && PressureReader.PumpIDExists(energyElementIdentifier.ToString()))
      {
        return ElementType.Pump;
      }

      if(!double.IsNaN(Reader.GetVspbTimeDetailDischarge(energyElementIdentifier, 0)))
      {
        return ElementType.VSPB;
      }

      if(!double.IsNaN(Reader.GetPumpStationTimeDetailDischarge(energyElementIdentifier, 0)))
      {
        return ElementType.PumpStation;
      }

      if(!double.IsNaN(Reader.GetTurbineTimeDetailDischarge(energyElementIdentifier, 0)))
      {
        return ElementType.Turbine;
      }

      if(!double.IsNaN(Reader.GetStorageBeginningHGL(energyElementIdentifier)))
      {
        return ElementType.Tank;
      }

      return ElementType.Unknown;
    }

    /// <summary>
    /// Builds a new FilePath from the source's full path, so replacing the extension leaves the
    /// context's source path unchanged.
    /// </summary>
    private FilePath GetPressureResultsFileName(DataExchangeContextBase dataExchangeContext)
    {
      var fileName = new FilePath((dataExchangeContext.DataExchangeSource as FilePath).GetFullPath());
      fileName.ReplaceFileExtension("out");

      return fileName;
    }

    private bool ValidatePressureResultsFileName(object dataExchangeContext)
    {
      var dataExchangeContextBase = dataExchangeContext as DataExchangeContextBase;

      FilePath pressureResultsFileName = GetPressureResultsFileName(dataExchangeContextBase);

      if(!pressureResultsFileName.GetExists())
      {
        if(Logger != null)
        {
          Logger.WriteMessage(OutputLevel.Error, TextManager.Current["hdiw_LogMessage_PressureOutputFileMissing", pressureResultsFileName.Path]);
        }

        return false;
      }

      return true;
    }

    #endregion

    #region Properties
    public override string SourceFileInvalidPathMessageKey
    {
      get
      {
        return "hdiw_LogMessage_EnergyOutputFileInvalidPath";
      }
    }

    public override string SourceFileMissingPathMessageKey
    {
      get
      {
        return "hdiw_LogMessage_EnergyOutputFileMissing";
      }
    }

    // Title of the data exchanger (name shown to the user)
    public override string DataExchangerTitle
    {
      get
      {
        return TextManager.Current["hdiw_NrgFileToCSVDataExchangerTitle"];
      }
    }

    // Version number of the data exchanger
    public override Version DataExchangerVersion
    {
      get
      {
        return new Version(1, 0, 1, 0);
      }
    }

    public override string DataExchangerCopyright
    {
      get
      {
        return TextManager.Current["hdiw_NrgFileToCSVDataExchangerCopyright"];
      }
    }

    private EnergyCostResultReader Reader
    {
      get
      {
        if(m_reader == null)
        {
          m_reader = new EnergyCostResultReader();
        }
        return m_reader;
      }
    }

    private PressureResultsReader PressureReader
    {
      get
      {
        if(m_pressureReader == null)
        {
          m_pressureReader = new PressureResultsReader();
        }

        return m_pressureReader;
      }
    }

    #endregion
  }
}
