// Stand-in for the data-integration framework's CSV export types (Syrofen.DataIntegration.ToCSV):
// the CSV options read from the settings and the base of every file-to-CSV exchanger, which
// checks the source, opens the export file (appending when asked) and archives it when done.
using System;
using System.IO;

using Syrofen.DataIntegration.Support;
using Syrofen.Support.OOP.Configuration;
using Syrofen.Support.OOP.FileSystem;
using Syrofen.Support.OOP.Logging;
using Syrofen.Support.Support;

namespace Syrofen.DataIntegration.ToCSV
{
    public interface IToCSVOptions
    {
        string TimeStampFormatString { get; }
        string ElementIDColumnLabel { get; }
        string TimeStampColumnLabel { get; }
        string ValueColumnLabel { get; }
        string UnitColumnLabel { get; }
        string FieldNameColumnLabel { get; }
        string UnitLabel { get; }
        bool EnableUnitColumn { get; }
        bool EnableFieldNameColumn { get; }
        bool EnableAppend { get; }
        bool EnableColumnHeaders { get; }
    }

    public class ToCSVOptions : IToCSVOptions
    {
        public ToCSVOptions(IConfigurationReader configurationReader)
        {
            TimeStampFormatString = ReadString(configurationReader, "hdi_TimeStampFormatString", "yyyy-MM-dd HH:mm:ss");
            ElementIDColumnLabel = ReadString(configurationReader, "hdi_ElementIDColumnLabel", "ElementID");
            TimeStampColumnLabel = ReadString(configurationReader, "hdi_TimeStampColumnLabel", "TimeStamp");
            ValueColumnLabel = ReadString(configurationReader, "hdi_ValueColumnLabel", "Value");
            UnitColumnLabel = ReadString(configurationReader, "hdi_UnitColumnLabel", "Unit");
            FieldNameColumnLabel = ReadString(configurationReader, "hdi_FieldNameColumnLabel", "FieldName");
            UnitLabel = ReadString(configurationReader, "hdi_UnitLabel", string.Empty);
            EnableUnitColumn = configurationReader.ReadBoolean(TextManager.Current["hdi_EnableUnitColumn"], false);
            EnableFieldNameColumn = configurationReader.ReadBoolean(TextManager.Current["hdi_EnableFieldNameColumn"], false);
            EnableAppend = configurationReader.ReadBoolean(TextManager.Current["hdi_EnableAppend"], false);
            EnableColumnHeaders = configurationReader.ReadBoolean(TextManager.Current["hdi_EnableColumnHeaders"], true);
        }

        private static string ReadString(IConfigurationReader configurationReader, string key, string defaultValue)
        {
            string value = configurationReader.ReadString(TextManager.Current[key]);
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        public string TimeStampFormatString { get; private set; }
        public string ElementIDColumnLabel { get; private set; }
        public string TimeStampColumnLabel { get; private set; }
        public string ValueColumnLabel { get; private set; }
        public string UnitColumnLabel { get; private set; }
        public string FieldNameColumnLabel { get; private set; }
        public string UnitLabel { get; private set; }
        public bool EnableUnitColumn { get; private set; }
        public bool EnableFieldNameColumn { get; private set; }
        public bool EnableAppend { get; private set; }
        public bool EnableColumnHeaders { get; private set; }
    }

    public abstract class FileToCSVDataExchangerBase : DataExchangerBase
    {
        private DataExchangeContextBase m_writerContext;

        public override object NewDataExchangeContext(IConfigurationReader configurationReader, string[] commandLineArgs)
        {
            return NewToCSVDataExchangeContext(Logger, configurationReader);
        }

        protected abstract object NewToCSVDataExchangeContext(ActionLogger logger, IConfigurationReader configurationReader);

        public override bool BeforeDoDataExchange(object dataExchangeContext)
        {
            DataExchangeContextBase context = (DataExchangeContextBase)dataExchangeContext;
            return ValidateSourcePath(context.DataExchangeSource as FilePath, SourceFileInvalidPathMessageKey, SourceFileMissingPathMessageKey);
        }

        public abstract string SourceFileInvalidPathMessageKey { get; }

        public abstract string SourceFileMissingPathMessageKey { get; }

        protected StreamWriter StreamWriter { get; private set; }

        /// <summary>
        /// True while the export file was opened to append to an existing file.
        /// </summary>
        protected bool IsAppending { get; private set; }

        protected bool OpenStreamWriter(DataExchangeContextBase dataExchangeContext)
        {
            FilePath destination = (FilePath)dataExchangeContext.DataExchangeDestination;
            IToCSVOptions options = dataExchangeContext as IToCSVOptions;

            try
            {
                IsAppending = options != null && options.EnableAppend && destination.GetExists();
                StreamWriter = new StreamWriter(destination.GetFullPath(), IsAppending);
                m_writerContext = dataExchangeContext;
                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException)
            {
                if (Logger != null)
                    Logger.WriteMessage(OutputLevel.Error, TextManager.Current["hdi_LogMessage_CannotOpenExportFile", destination.Path, exception.Message]);
                return false;
            }
        }

        /// <summary>
        /// Closes the export file, then archives it when the context's archive settings ask.
        /// </summary>
        protected void CloseStreamWriter()
        {
            if (StreamWriter == null)
                return;

            StreamWriter.Dispose();
            StreamWriter = null;

            IFileArchiverSettings archive = m_writerContext as IFileArchiverSettings;
            if (archive != null && archive.EnableArchive)
                ArchiveFile(archive);
        }

        private void ArchiveFile(IFileArchiverSettings archive)
        {
            FilePath file = archive.EssentialFile;
            string extension = Path.GetExtension(file.Path).TrimStart('.');

            if (!file.GetExists())
            {
                if (Logger != null)
                    Logger.WriteMessage(OutputLevel.Warning, TextManager.Current[archive.EssentialFileNotFoundTextManagerKey, file.Path]);
                return;
            }

            if (archive.CheckForEssentialFileExtension && !ContainsIgnoringCase(archive, extension))
            {
                if (Logger != null)
                    Logger.WriteMessage(OutputLevel.Warning, TextManager.Current[archive.EssentialFileExtensionNotIncludedKey, file.Path]);
                return;
            }

            DateTime now = archive.EnableUTCTimeStamp ? DateTime.UtcNow : DateTime.Now;
            Directory.CreateDirectory(archive.ArchiveDirectory.GetFullPath());
            string archived = Path.Combine(archive.ArchiveDirectory.GetFullPath(),
                Path.GetFileNameWithoutExtension(file.Path) + "_" + now.ToString("yyyyMMdd_HHmmss_fff", System.Globalization.CultureInfo.InvariantCulture) + Path.GetExtension(file.Path));
            File.Copy(file.GetFullPath(), archived, true);

            if (Logger != null)
                Logger.WriteMessage(OutputLevel.Verbose, TextManager.Current["hdi_LogMessage_Archived", file.Path, archived]);
        }

        private static bool ContainsIgnoringCase(IFileArchiverSettings archive, string extension)
        {
            foreach (string candidate in archive.FileExtensionsToArchive)
            {
                if (string.Equals(candidate, extension, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }
    }
}
