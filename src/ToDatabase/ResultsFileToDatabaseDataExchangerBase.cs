/*
 * Opens a saved water model project together with the results of one scenario, so that a subclass
 * can write those results to a database. BeforeDoDataExchange takes the project file and scenario
 * ID from the command-line arguments and validates them. DoDataExchange then runs OpenProject, the
 * subclass's WriteDatabaseResults and CloseProject, in that order. By default OpenProject works on
 * copies of the project, its database and its results files in a per-user temporary folder.
 * CloseProject releases the data source and results reader and deletes those copies. The protected
 * properties carry the opened objects between these steps.
 */
using System;
using System.Data;
using System.IO;

using Syrofen.Domain;
using Syrofen.Domain.ModelingObjects.Water;
using Syrofen.Framework.Manager;
using Syrofen.Support.OOP.FileSystem;
using Syrofen.Support.OOP.Library;
using Syrofen.Support.Storage;
using Syrofen.Support.Support;

using Syrofen.Calculations.Pressure.Domain;
using Syrofen.Calculations.Pressure.ResultsReader;
using Syrofen.DataIntegration.DataExchange.ToDatabase;

namespace Syrofen.DataIntegration.Water.ToDatabase
{
	abstract class ResultsFileToDatabaseDataExchangerBase : ToDatabaseDataExchangerBase
	{
		#region Fields

		protected DataSet OutputDataSet;

		/// <summary>
		/// These three constants are the folder names that LocalUserTemporaryDirectory nests under
		/// the system temp path.
		/// </summary>
		const string BENTLEY = "Bentley";
		const string APP_NAME = "WaterGEMS";
		const string PROCESS_NAME = "SQL";

		#endregion
		
		#region Overrides

		public override bool BeforeDoDataExchange(Object dataExchangeContext)
		{
			if (!base.BeforeDoDataExchange(dataExchangeContext))
				return false;

			// The context must be the raw command-line string array, and both argument values are
			// read from it.
			string[] commandLineArgs = (string[])dataExchangeContext;
			CommandLineArguments["WTG_FILE"] = new CommandLineArgument(Syrofen.Support.Support.TextManager.Current["hdi_CommandLineKey_InputFile"], false, String.Empty, commandLineArgs);
			CommandLineArguments["SCENARIO_ID"] = new CommandLineArgument(Syrofen.Support.Support.TextManager.Current["hdi_CommandLineKey_ScenarioID"], false, -1, commandLineArgs);

			// The base key check runs first. Validation then also sets OriginalWtgFilepath and
			// ScenarioID for OpenProject.
			if (MissingRequiredCommandKey())
				return false;

			if (!ValidateDataExchangeSource())
				return false;

			return true;
		}

		public override bool DoDataExchange(Object dataExchangeContext)
		{
			try
			{
				// A false return here can come after the data source was already opened, because a
				// scenario without results returns false; the finally block still closes it.
				if (!OpenProject())
					return false;

				return WriteDatabaseResults();
			}
			finally
			{
				// Runs even when OpenProject or WriteDatabaseResults throws, so the temporary
				// copies are removed and the data source and results reader released.
				CloseProject();
			}
		}

		#endregion

		#region Protected Properties

		/// <summary>
		/// Set by ValidateDataExchangeSource; OpenProject derives every companion file name from
		/// it.
		/// </summary>
		protected FilePath OriginalWtgFilepath { get; set; }

		/// <summary>
		/// Set only when OpenProject uses temporary files; CloseProject derives the names of the
		/// copies to delete from it.
		/// </summary>
		protected FilePath TempWtgFilepath { get; set; }

		/// <summary>
		/// Positive once validation has passed, and part of both results file names.
		/// </summary>
		protected int ScenarioID { get; set; }

		protected string ScenarioLabel { get; set; }

		protected IdahoDataSource DataSource { get; set; }

		protected IDomainDataSet DomainDataSet { get; set; }

		protected IPresentationUnitsManager PresentationUnits { get; set; }

		protected PressureResultsReader ResultsReader { get; set; }

		#endregion

		#region Private Properties

		private string LocalUserTemporaryDirectory
		{
			get
			{
				// Make information local to the current user profile
				string tempDirectory = Path.Combine(Path.GetTempPath(), BENTLEY);

				// Create subdirectories for the application and process name
				tempDirectory = Path.Combine(tempDirectory, APP_NAME, PROCESS_NAME);
				// Each read rebuilds the path and creates the folder if it is missing, so every
				// copy in OpenProject resolves to the same folder.
				try
				{
					if (!Directory.Exists(tempDirectory))
					{
						Directory.CreateDirectory(tempDirectory);
					}
				}
				catch
				{
					// If we can't access the directory, use the default temp directory.
					tempDirectory = Path.GetTempPath();
				}
				return tempDirectory;
			}
		}

		#endregion

		protected bool OpenProject(bool useTempFiles = true)
		{
			string wtgFileName = OriginalWtgFilepath.GetFullPath();
			string dbFilePath = wtgFileName + ".sqlite";
			// Example: for project "net.wtg" and scenario 3, the companion files are
			// "net.wtg.sqlite", "net.wtg_1_3.out" and "net.wtg_1_3.wq". CloseProject rebuilds the
			// same names, so the two methods must change together.
			string resultsFilePath = wtgFileName + string.Format("_1_{0}.out", ScenarioID.ToString());
			string qualityResultsFilePath = wtgFileName + string.Format("_1_{0}.wq", ScenarioID.ToString());

			if (useTempFiles)
			{
				TempWtgFilepath =  new FilePath(Path.Combine(LocalUserTemporaryDirectory, Path.GetFileName(wtgFileName)));
				// Each copy overwrites an earlier one with the same name. The project, database
				// and results files must exist, because File.Copy throws otherwise, while the
				// quality file is copied only when present.
				File.Copy(wtgFileName, Path.Combine(LocalUserTemporaryDirectory, Path.GetFileName(wtgFileName)), true);
				wtgFileName = Path.Combine(LocalUserTemporaryDirectory, Path.GetFileName(wtgFileName));

				File.Copy(dbFilePath, Path.Combine(LocalUserTemporaryDirectory, Path.GetFileName(dbFilePath)), true);
				dbFilePath = Path.Combine(LocalUserTemporaryDirectory, Path.GetFileName(dbFilePath));

				File.Copy(resultsFilePath, Path.Combine(LocalUserTemporaryDirectory, Path.GetFileName(resultsFilePath)), true);
				resultsFilePath = Path.Combine(LocalUserTemporaryDirectory, Path.GetFileName(resultsFilePath));

				FileLibrary.SetReadWriteSafely(wtgFileName);
				FileLibrary.SetReadWriteSafely(dbFilePath);
				FileLibrary.SetReadWriteSafely(resultsFilePath);

				if (File.Exists(qualityResultsFilePath))
				{
					File.Copy(qualityResultsFilePath, Path.Combine(LocalUserTemporaryDirectory, Path.GetFileName(qualityResultsFilePath)), true);
					qualityResultsFilePath = Path.Combine(LocalUserTemporaryDirectory, Path.GetFileName(qualityResultsFilePath));

					FileLibrary.SetReadWriteSafely(qualityResultsFilePath);
				}
			}

			// Create storage
			IStorageManager storageManager = new StorageManagerBase(new XmlStorageFileBase("WaterGEMS Project", wtgFileName), 1);

			// Create and Register Presentation Units
			NumericPresentationManager numericPresentationManager = new NumericPresentationManager();
			XmlNumericPresentationManagerStorageElement numericPresentationsStorageElement = new XmlNumericPresentationManagerStorageElement(1, numericPresentationManager);
			// The element is registered before Read so that the read includes it.
			storageManager.Register(numericPresentationsStorageElement);

			storageManager.Read();

			IPresentationUnitsManager presentationUnitsManager = new PresentationUnitsManager(numericPresentationManager);

			DataSource = new IdahoDataSource(presentationUnitsManager);

			DataSource.SetConnectionProperty(ConnectionProperty.ConnectionType, ConnectionType.Private);
			// Opens the database copy, or the original file when temporary files are off, by its
			// file path over a private connection.
			DataSource.SetConnectionProperty(ConnectionProperty.ConnectionString, dbFilePath);
			DataSource.Open();

			if (!DataSource.IsOpen())
				throw new ApplicationException("Failed to open '" + wtgFileName + "'");

			DomainDataSet = DataSource.IdahoDomainDataSet;

			// The scenario is made active before its label is read and its results are checked.
			DomainDataSet.ScenarioManager.ActiveScenarioID = ScenarioID;
			ScenarioLabel = (string)DomainDataSet.ScenarioManager.ModelingElementField("Label").GetValue(ScenarioID);

			// Returns false without opening the results reader when the scenario has no results.
			// DataSource and DomainDataSet stay set, so CloseProject can release them.
			if (!(DomainDataSet.NumericalEngine("EpaNetEngine").ResultDataConnection as WaterResultDataConnection).HasResults(ScenarioID))
			{
				return false;
			}

			PresentationUnits = (DomainDataSet as IDomainDataSetUnitPresentation).PresentationUnitManager;

			ResultsReader = new PressureResultsReader();
			// Opens the .out file, which is the temporary copy when copies are used.
			ResultsReader.Open(resultsFilePath);

			return true;
		}

		/// <summary>
		/// Also runs after OpenProject stopped part way, so each step skips what was never opened.
		/// </summary>
		protected void CloseProject(bool useTempFiles = true)
		{
			(DomainDataSet?.NumericalEngine("EpaNetEngine").ResultDataConnection as WaterResultDataConnection)?.Close(ScenarioID);

			DataSource?.Close();
			DataSource?.Dispose();
			// Clearing the reference after disposal lets a later call skip the data source.
			DataSource = null;

			ResultsReader?.Close();

			if (useTempFiles)
			{
				string wtgFileName = TempWtgFilepath.GetFullPath();
				string dbFilePath = wtgFileName + ".sqlite";
				string resultsFilePath = wtgFileName + string.Format("_1_{0}.out", ScenarioID.ToString());
				string qualityResultsFilePath = wtgFileName + string.Format("_1_{0}.wq", ScenarioID.ToString());

				// Delete files
				File.Delete(wtgFileName);
				File.Delete(dbFilePath);
				File.Delete(resultsFilePath);
				// File.Delete does not throw for a missing file, so this call is harmless when no
				// quality file was copied.
				File.Delete(qualityResultsFilePath);
			}
		}

		private bool ValidateDataExchangeSource()
		{
			// The path comes from the WTG_FILE argument and is checked with the subclass's message
			// keys.
			OriginalWtgFilepath = new FilePath((string)CommandLineArguments["WTG_FILE"].Value);
			if (!ValidateSourcePath(OriginalWtgFilepath, SourceFileInvalidPathMessageKey, SourceFileMissingPathMessageKey))
				return false;

			try
			{
				ScenarioID = (int)CommandLineArguments["SCENARIO_ID"].Value;
				// Zero and negative IDs such as -1 fail. A value that is not a boxed int throws
				// InvalidCastException on the cast, which is caught, and the check also fails.
				if (ScenarioID <= 0)
					return false;
			}
			catch
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Runs only after OpenProject has returned true, so DomainDataSet, PresentationUnits,
		/// ResultsReader and ScenarioLabel are all set.
		/// </summary>
		protected abstract bool WriteDatabaseResults();

		public abstract String SourceFileInvalidPathMessageKey { get; }

		public abstract String SourceFileMissingPathMessageKey { get; }

		protected abstract int[] GetTimeStepsFromReader();

		protected abstract long GetStartDateTimeInTicks();
	}
}
