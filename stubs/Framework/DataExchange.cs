// Stand-in for the data-integration framework's core types (Syrofen.DataIntegration): the
// exchanger interface and base, the context and item bases.
using System;
using System.IO;

using Syrofen.Support.OOP.Configuration;
using Syrofen.Support.OOP.FileSystem;
using Syrofen.Support.OOP.Logging;
using Syrofen.Support.Support;

namespace Syrofen.DataIntegration
{
    /// <summary>
    /// What the host calls: it sets the logger, asks for the context, then calls
    /// BeforeDoDataExchange and DoDataExchange.
    /// </summary>
    public interface IDataExchanger
    {
        ActionLogger Logger { get; set; }

        object NewDataExchangeContext(IConfigurationReader configurationReader, string[] commandLineArgs);

        bool BeforeDoDataExchange(object dataExchangeContext);

        bool DoDataExchange(object dataExchangeContext);
    }

    public abstract class DataExchangerBase : IDataExchanger
    {
        public ActionLogger Logger { get; set; }

        public abstract object NewDataExchangeContext(IConfigurationReader configurationReader, string[] commandLineArgs);

        public abstract bool BeforeDoDataExchange(object dataExchangeContext);

        public abstract bool DoDataExchange(object dataExchangeContext);

        public abstract string DataExchangerTitle { get; }

        public abstract Version DataExchangerVersion { get; }

        public abstract string DataExchangerCopyright { get; }

        /// <summary>
        /// False, with the message of the given key logged as an error, when the path is empty or
        /// not a valid path, or when the file does not exist.
        /// </summary>
        protected bool ValidateSourcePath(FilePath sourcePath, string invalidPathMessageKey, string missingPathMessageKey)
        {
            string path = sourcePath == null ? string.Empty : sourcePath.Path;
            bool valid = !string.IsNullOrWhiteSpace(path) && path.IndexOfAny(Path.GetInvalidPathChars()) < 0;

            if (!valid || !sourcePath.GetExists())
            {
                if (Logger != null)
                    Logger.WriteMessage(OutputLevel.Error, TextManager.Current[valid ? missingPathMessageKey : invalidPathMessageKey, path]);
                return false;
            }

            return true;
        }
    }

    public abstract class DataExchangeContextBase
    {
        private FilePath m_dataExchangeSource;

        protected DataExchangeContextBase(ActionLogger logger, IConfigurationReader configurationReader)
        {
            ConfigurationReader = configurationReader;
        }

        protected IConfigurationReader ConfigurationReader { get; private set; }

        /// <summary>
        /// The source file named by the settings.
        /// </summary>
        public virtual object DataExchangeSource
        {
            get
            {
                if (m_dataExchangeSource == null)
                    m_dataExchangeSource = ReadFilePath(TextManager.Current["hdi_SourceFileName"]);
                return m_dataExchangeSource;
            }
        }

        public abstract object DataExchangeDestination { get; }

        protected FilePath ReadFilePath(string key)
        {
            return new FilePath(ConfigurationReader.ReadString(key));
        }
    }

    /// <summary>
    /// A context that exchanges one named field.
    /// </summary>
    public abstract class UnitizedFieldDataExchangeContextBase : DataExchangeContextBase
    {
        protected UnitizedFieldDataExchangeContextBase(ActionLogger logger, IConfigurationReader configurationReader)
            : base(logger, configurationReader)
        {
        }

        public abstract string FieldName { get; }
    }

    public abstract class DataExchangeItemBase
    {
        protected DataExchangeItemBase(ActionLogger logger, object elementIdentifier, DataExchangeContextBase dataExchangeContext)
        {
            ElementIdentifier = elementIdentifier;
            DataExchangeContext = dataExchangeContext;
        }

        public object ElementIdentifier { get; private set; }

        public DataExchangeContextBase DataExchangeContext { get; private set; }
    }

    public abstract class DataExchangeAllItemsBase
    {
        protected DataExchangeAllItemsBase(ActionLogger logger, DataExchangeContextBase dataExchangeContext)
        {
            DataExchangeContext = dataExchangeContext;
        }

        public DataExchangeContextBase DataExchangeContext { get; private set; }
    }
}
