// Stand-in for the data-integration framework's database export types
// (Syrofen.DataIntegration.DataExchange.ToDatabase): the schema description, the command-line
// arguments and the base of every to-database exchanger, which reads the connection arguments.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;

using Syrofen.Support.OOP.Configuration;
using Syrofen.Support.OOP.Logging;
using Syrofen.Support.Support;

namespace Syrofen.DataIntegration.DataExchange.ToDatabase
{
    /// <summary>
    /// Column types. The second names are aliases of the member they stand for: a schema may say
    /// Integer and Float for the types whose size the precision flags choose.
    /// </summary>
    public enum DatabaseSchemaDataType
    {
        BIT,
        INT,
        BIGINT,
        REAL,
        FLOAT,
        DATETIME,
        VARCHAR,
        INT_OR_BIGINT,
        REAL_OR_FLOAT,

        Bit = BIT,
        Guid = INT,
        Datetime = DATETIME,
        Varachar = VARCHAR,
        Integer = INT_OR_BIGINT,
        Float = REAL_OR_FLOAT
    }

    public class DatabaseSchemaForeignKey
    {
        public string ColumnName { get; set; }
        public string ReferenceTableName { get; set; }
    }

    public class DatabaseSchemaTable
    {
        public SortedDictionary<string, DatabaseSchemaDataType> ColumnDataTypes { get; set; }
        public string PrimaryKeyColumnName { get; set; }
        public SortedDictionary<string, DatabaseSchemaForeignKey> ForeignKeys { get; set; }
    }

    public class DatabaseSchemaDescription
    {
        public string SchemaName { get; set; }
        public string SchemaVersion { get; set; }
        public SortedDictionary<string, DatabaseSchemaTable> Tables { get; set; }
    }

    /// <summary>
    /// One WHERE condition: column, operator, value and the word that joins it to the one before.
    /// </summary>
    public class DatabaseQueryFilter
    {
        public DatabaseQueryFilter(string columnName, string comparisonOperator, string value, string conjunction)
        {
            ColumnName = columnName;
            ComparisonOperator = comparisonOperator;
            Value = value;
            Conjunction = conjunction;
        }

        public string ColumnName { get; private set; }
        public string ComparisonOperator { get; private set; }
        public string Value { get; private set; }
        public string Conjunction { get; private set; }
    }

    /// <summary>
    /// A Key=Value argument. Value has the type of the default; a value that does not parse as
    /// that type leaves the raw text in Value and sets InvalidInput.
    /// </summary>
    public class CommandLineArgument
    {
        public CommandLineArgument(string key, bool isRequired, object defaultValue, string[] args)
        {
            Key = key;
            IsRequired = isRequired;
            Value = defaultValue;
            IsMissing = true;

            foreach (string arg in args ?? new string[0])
            {
                int separator = arg.IndexOf('=');
                if (separator <= 0 || !string.Equals(arg.Substring(0, separator).TrimStart('-', '/'), key, StringComparison.OrdinalIgnoreCase))
                    continue;

                string text = arg.Substring(separator + 1);
                IsMissing = false;
                Value = Parse(text, defaultValue);
                InvalidInput = Value == null;
                if (InvalidInput)
                    Value = text;
            }
        }

        private static object Parse(string text, object defaultValue)
        {
            if (defaultValue is bool)
            {
                bool flag;
                return bool.TryParse(text, out flag) ? (object)flag : null;
            }
            if (defaultValue is int)
            {
                int number;
                return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) ? (object)number : null;
            }
            return text;
        }

        public string Key { get; private set; }
        public bool IsRequired { get; private set; }
        public object Value { get; private set; }
        public bool IsMissing { get; private set; }
        public bool InvalidInput { get; private set; }
    }

    public abstract class ToDatabaseDataExchangerBase : DataExchangerBase
    {
        protected ToDatabaseDataExchangerBase()
        {
            CommandLineArguments = new Dictionary<string, CommandLineArgument>();
        }

        /// <summary>
        /// The context of a database exchanger is its command-line arguments.
        /// </summary>
        public override object NewDataExchangeContext(IConfigurationReader configurationReader, string[] commandLineArgs)
        {
            return commandLineArgs;
        }

        protected Dictionary<string, CommandLineArgument> CommandLineArguments { get; private set; }

        protected DatabaseHelper DatabaseHelper { get; private set; }

        /// <summary>
        /// Reads the connection arguments and sets up DatabaseHelper; false when a required one is
        /// missing.
        /// </summary>
        public override bool BeforeDoDataExchange(object dataExchangeContext)
        {
            string[] args = (string[])dataExchangeContext;
            CommandLineArguments["DATABASE_HOST"] = new CommandLineArgument(TextManager.Current["hdi_CommandLineKey_DatabaseHost"], true, string.Empty, args);
            CommandLineArguments["DATABASE_PORT"] = new CommandLineArgument(TextManager.Current["hdi_CommandLineKey_DatabasePort"], false, 5432, args);
            CommandLineArguments["DATABASE_NAME"] = new CommandLineArgument(TextManager.Current["hdi_CommandLineKey_DatabaseName"], true, string.Empty, args);
            CommandLineArguments["DATABASE_USER"] = new CommandLineArgument(TextManager.Current["hdi_CommandLineKey_DatabaseUser"], true, string.Empty, args);
            CommandLineArguments["DATABASE_PASSWORD"] = new CommandLineArgument(TextManager.Current["hdi_CommandLineKey_DatabasePassword"], false, string.Empty, args);

            if (MissingRequiredCommandKey())
                return false;

            if (CommandLineArguments["DATABASE_PORT"].InvalidInput)
            {
                if (Logger != null)
                    Logger.WriteMessage(OutputLevel.Error, TextManager.Current["hdi_LogMessage_InvalidCommandLineValue", CommandLineArguments["DATABASE_PORT"].Key, CommandLineArguments["DATABASE_PORT"].Value]);
                return false;
            }

            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder["Host"] = CommandLineArguments["DATABASE_HOST"].Value;
            builder["Port"] = CommandLineArguments["DATABASE_PORT"].Value;
            builder["Database"] = CommandLineArguments["DATABASE_NAME"].Value;
            builder["Username"] = CommandLineArguments["DATABASE_USER"].Value;
            builder["Password"] = CommandLineArguments["DATABASE_PASSWORD"].Value;
            DatabaseHelper = new DatabaseHelper(builder, Logger);
            return true;
        }

        /// <summary>
        /// Logs each registered required argument that is missing; true when any is.
        /// </summary>
        protected bool MissingRequiredCommandKey()
        {
            bool missing = false;
            foreach (CommandLineArgument argument in CommandLineArguments.Values)
            {
                if (argument.IsRequired && argument.IsMissing)
                {
                    missing = true;
                    if (Logger != null)
                        Logger.WriteMessage(OutputLevel.Error, TextManager.Current["hdi_LogMessage_MissingCommandLineKey", argument.Key]);
                }
            }
            return missing;
        }
    }
}
