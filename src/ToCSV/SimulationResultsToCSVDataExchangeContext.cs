/*
 * Holds the settings of a results-to-CSV export, read from a configuration reader, and exposes
 * them through the archive-settings and CSV-options interfaces that the exchangers use. The
 * constructor resolves the destination file first, builds the archive options from that file's
 * directory and then loads the CSV options. Every interface property forwards to one of those two
 * option objects. Element IDs, element tags and the tag switch are read lazily on first access and
 * cached for the life of the context, so later configuration changes are not seen.
 */
using System.Collections.Generic;

using Syrofen.Support.OOP.Configuration;
using Syrofen.DataIntegration.Support;
using Syrofen.Support.OOP.FileSystem;
using Syrofen.Support.OOP.Library;
using Syrofen.Support.OOP.Logging;
using Syrofen.DataIntegration.ToCSV;
using Syrofen.Support.Support;
using Syrofen.Domain.ModelingObjects.Water;

namespace Syrofen.DataIntegration.Water.ToCSV
{
    class SimulationResultsToCSVDataExchangeContext : SimulationResultsDataExchangeContextBase, IFileArchiverSettings, IToCSVOptions
    {
        #region Private Members

        /// <summary>
        /// Caches the destination path; it is filled on the first read of DataExchangeDestination.
        /// </summary>
        private FilePath m_dataExchangeDestination;

        private IList<int> m_elementIDs;
        private IList<string> m_elementTags;
        /// <summary>
        /// Holds the configured value only once EnableElementTagsInitialized is true.
        /// </summary>
        private bool m_enableElementTags;

        #endregion Private Members

        #region Constructor

        public SimulationResultsToCSVDataExchangeContext(ActionLogger logger, IConfigurationReader configurationReader)
            : base(logger, configurationReader)
        {
            // Reading DataExchangeDestination here triggers its lazy load, and the directory of
            // that destination file becomes the archive source directory.
            FilePath originalFile = DataExchangeDestination as FilePath;
            DirectoryPath originalPath = new DirectoryPath(originalFile.GetDirectory());
            ArchiveOptions = new FileDestinationArchiveOptions(configurationReader, originalPath, originalFile);
            ToCSVOptions = new ToCSVOptions(configurationReader);

            // Clears the loaded flag, so the first read of EnableElementTags goes to the
            // configuration.
            InitializeFlags();
        }

        #endregion Constructor

        #region IFileArchiverSettings

        /// <summary>
        /// These archive settings forward to ArchiveOptions, which the constructor builds from the
        /// destination file.
        /// </summary>
        public bool EnableArchive
        {
            get { return ArchiveOptions.EnableArchive; }
        }

        public DirectoryPath ArchiveDirectory
        {
            get { return ArchiveOptions.ArchiveDirectory; }
        }

        public IList<string> FileExtensionsToArchive
        {
            get { return ArchiveOptions.FileExtensionsToArchive; }
        }

        public bool EnableUTCTimeStamp
        {
            get { return ArchiveOptions.EnableUTCTimeStamp; }
        }

        public DirectoryPath SourceDirectory
        {
            get { return ArchiveOptions.SourceDirectory; }
        }

        public FilePath SourceFile
        {
            get { return ArchiveOptions.SourceFile; }
        }

        public FilePath EssentialFile
        {
            get { return ArchiveOptions.EssentialFile; }
        }

        public string EssentialFileNotFoundTextManagerKey
        {
            get { return ArchiveOptions.EssentialFileNotFoundTextManagerKey; }
        }

        public bool CheckForEssentialFileExtension
        {
            get { return ArchiveOptions.CheckForEssentialFileExtension; }
        }

        public string EssentialFileExtensionNotIncludedKey
        {
            get { return ArchiveOptions.EssentialFileExtensionNotIncludedKey; }
        }

        #endregion IFileArchiverSettings

        #region IToCSVOptions

        /// <summary>
        /// These CSV settings forward to ToCSVOptions, which lets the exchangers use the context
        /// itself as their IToCSVOptions.
        /// </summary>
        public string TimeStampFormatString
        {
            get { return ToCSVOptions.TimeStampFormatString; }
        }

        public string ElementIDColumnLabel
        {
            get { return ToCSVOptions.ElementIDColumnLabel; }
        }

        public string TimeStampColumnLabel
        {
            get { return ToCSVOptions.TimeStampColumnLabel; }
        }

        public string ValueColumnLabel
        {
            get { return ToCSVOptions.ValueColumnLabel; }
        }

        public string UnitColumnLabel
        {
            get { return ToCSVOptions.UnitColumnLabel; }
        }

        public string FieldNameColumnLabel
        {
            get { return ToCSVOptions.FieldNameColumnLabel; }
        }

        public string UnitLabel
        {
            get { return ToCSVOptions.UnitLabel; }
        }

        public bool EnableUnitColumn
        {
            get { return ToCSVOptions.EnableUnitColumn; }
        }

        public bool EnableFieldNameColumn
        {
            get { return ToCSVOptions.EnableFieldNameColumn; }
        }

        public bool EnableAppend
        {
            get { return ToCSVOptions.EnableAppend; }
        }

        public bool EnableColumnHeaders
        {
            get { return ToCSVOptions.EnableColumnHeaders; }
        }

        #endregion IToCSVOptions

        #region DataExchangeContextBase

        public override object DataExchangeDestination
        {
            get
            {
                // The path is read once through the localized key and then reused, so the
                // constructor and every later caller get the same object.
                if(m_dataExchangeDestination == null)
                {
                    m_dataExchangeDestination = ReadFilePath(Syrofen.Support.Support.TextManager.Current["hdi_ExportFileName"]);
                }

                return m_dataExchangeDestination;
            }
        }

        #endregion DataExchangeContextBase

        #region Private Methods

        private void InitializeFlags()
        {
            // A bool alone cannot mark "not read yet", so this separate flag tracks whether
            // m_enableElementTags holds the configured value.
            EnableElementTagsInitialized = false;
        }

        #endregion

        #region Public Properties

        public IList<int> ElementIDs
        {
            get
            {
                if (m_elementIDs == null)
                {
                    m_elementIDs = new List<int>();

                    // The raw value is a single CSV string. It is tokenized, each token must parse
                    // as an int, and the first occurrence of each value is kept.
                    string elementIDs = ConfigurationReader.ReadString(Syrofen.Support.Support.TextManager.Current["hdi_ElementIDs"]);
                    IDictionary<int, int> elementIDHash = new Dictionary<int, int>();

                    foreach(string elementID in StringLibrary.TokenizeCsv(elementIDs))
                    {
                        int elementIDInt;

                        // Non-integer tokens and repeated values are dropped without a message;
                        // for example, "10,abc,12,10" gives [10, 12] in that order.
                        if(int.TryParse(elementID, out elementIDInt) && !elementIDHash.ContainsKey(elementIDInt))
                        {
                            elementIDHash.Add(elementIDInt, 0);
                            m_elementIDs.Add(elementIDInt);
                        }
                    }
                }

                return m_elementIDs;
            }
        }

        public IList<string> ElementTags
        {
            get
            {
                if (m_elementTags == null)
                {
                    m_elementTags = new List<string>();

                    string elementTags = ConfigurationReader.ReadString(Syrofen.Support.Support.TextManager.Current["hdi_ElementTags"]);
                    IDictionary<string, int> elementTagHash = new Dictionary<string, int>();

                    foreach (string elementTag in StringLibrary.TokenizeCsv(elementTags))
                    {
                        // Repeats are matched with the dictionary's default case-sensitive string
                        // comparison, so "A,B,A" gives [A, B]. Dropping repeats here changes the
                        // count that ValidateElementTags compares against ElementIDs.
                        if (elementTagHash.ContainsKey(elementTag))
                            continue;

                        elementTagHash.Add(elementTag, 0);
                        m_elementTags.Add(elementTag);
                    }
                }

                return m_elementTags;
            }
        }

        public bool EnableElementTags
        {
            get
            {
                if (!EnableElementTagsInitialized)
                {
                    // The flag is set only after the read succeeds, so a read that throws is tried
                    // again on the next access.
                    m_enableElementTags = ConfigurationReader.ReadBoolean(Syrofen.Support.Support.TextManager.Current["hdi_EnableElementTags"], false);
                    EnableElementTagsInitialized = true;
                }
                return m_enableElementTags;
            }
        }

        #endregion Public Properties

        #region Private Properties

        private FileDestinationArchiveOptions ArchiveOptions { get; set; }
        private ToCSVOptions ToCSVOptions { get; set; }
        private bool EnableElementTagsInitialized { get; set; }

        #endregion Private Properties
    }
}
