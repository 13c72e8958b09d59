// Stand-in for the support library's string table (Syrofen.Support.Support.TextManager): looks a
// key up in the registered resource managers first, then in the framework's own strings, and
// formats it with the arguments given. Placeholders beyond the arguments stay as they are.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Text.RegularExpressions;

namespace Syrofen.Support.Support
{
    public class TextManager
    {
        private static readonly TextManager s_current = new TextManager();
        private static readonly Regex s_placeholder = new Regex(@"\{(\d+)\}");

        private readonly List<ResourceManager> m_resourceManagers = new List<ResourceManager>();

        /// <summary>
        /// The framework's own strings: the settings and command-line key names, and its messages.
        /// </summary>
        private static readonly Dictionary<string, string> s_frameworkStrings = new Dictionary<string, string>
        {
            { "hdi_SourceFileName", "SourceFile" },
            { "hdi_ExportFileName", "ExportFile" },
            { "hdi_FieldName", "FieldName" },
            { "hdi_TimeOption", "TimeOption" },
            { "hdi_EnableBatch", "EnableBatch" },
            { "hdi_UnitConversionFactor", "UnitConversionFactor" },
            { "hdi_ExchangePrecision", "ExchangePrecision" },
            { "hdi_ElementIDs", "ElementIDs" },
            { "hdi_ElementTags", "ElementTags" },
            { "hdi_EnableElementTags", "EnableElementTags" },
            { "hdi_TimeStampFormatString", "TimeStampFormat" },
            { "hdi_ElementIDColumnLabel", "ElementIDColumnLabel" },
            { "hdi_TimeStampColumnLabel", "TimeStampColumnLabel" },
            { "hdi_ValueColumnLabel", "ValueColumnLabel" },
            { "hdi_UnitColumnLabel", "UnitColumnLabel" },
            { "hdi_FieldNameColumnLabel", "FieldNameColumnLabel" },
            { "hdi_UnitLabel", "UnitLabel" },
            { "hdi_EnableUnitColumn", "EnableUnitColumn" },
            { "hdi_EnableFieldNameColumn", "EnableFieldNameColumn" },
            { "hdi_EnableAppend", "EnableAppend" },
            { "hdi_EnableColumnHeaders", "EnableColumnHeaders" },
            { "hdi_EnableArchive", "EnableArchive" },
            { "hdi_ArchiveDirectory", "ArchiveDirectory" },
            { "hdi_FileExtensionsToArchive", "FileExtensionsToArchive" },
            { "hdi_EnableUTCTimeStamp", "EnableUTCTimeStamp" },
            { "hdi_CommandLineKey_DatabaseHost", "DatabaseHost" },
            { "hdi_CommandLineKey_DatabasePort", "DatabasePort" },
            { "hdi_CommandLineKey_DatabaseName", "DatabaseName" },
            { "hdi_CommandLineKey_DatabaseUser", "DatabaseUser" },
            { "hdi_CommandLineKey_DatabasePassword", "DatabasePassword" },
            { "hdi_CommandLineKey_InputFile", "InputFile" },
            { "hdi_CommandLineKey_ScenarioID", "ScenarioID" },
            { "hdi_CommandLineKey_CreateTables", "CreateTables" },
            { "hdi_CommandLineKey_UploadLabel", "UploadLabel" },
            { "hdi_CommandLineKey_ShrinkDatabase", "ShrinkDatabase" },
            { "hdi_CommandLineKey_DebugMode", "DebugMode" },
            { "hdi_CommandLineKey_Projection", "Projection" },
            { "hdi_CommandLineKey_EnableRollbacks", "EnableRollbacks" },
            { "hdi_CommandLineKey_UseIntegerPrecision", "UseIntegerPrecision" },
            { "hdi_CommandLineKey_UseSinglePecision", "UseSinglePrecision" },
            { "hdi_LogMessage_WritingToCSVFile", "Writing to CSV file: {0}" },
            { "hdi_LogMessage_LinesWritten", "{0} lines written." },
            { "hdi_LogMessage_MissingCommandLineKey", "Missing required command line argument '{0}'." },
            { "hdi_LogMessage_InvalidCommandLineValue", "Invalid value '{1}' for command line argument '{0}'." },
            { "hdi_LogMessage_CannotOpenExportFile", "Cannot open export file '{0}': {1}" },
            { "hdi_LogMessage_ArchiveEssentialFileNotFound", "File to archive '{0}' does not exist." },
            { "hdi_LogMessage_ArchiveEssentialFileExtensionNotIncluded", "The extension of '{0}' is not among the extensions to archive." },
            { "hdi_LogMessage_Archived", "Archived '{0}' as '{1}'." },
        };

        public static TextManager Current
        {
            get { return s_current; }
        }

        public void RegisterResourceManager(ResourceManager resourceManager)
        {
            lock (m_resourceManagers)
            {
                if (!m_resourceManagers.Contains(resourceManager))
                    m_resourceManagers.Add(resourceManager);
            }
        }

        public string this[string key, params object[] args]
        {
            get
            {
                string text = null;
                lock (m_resourceManagers)
                {
                    foreach (ResourceManager resourceManager in m_resourceManagers)
                    {
                        text = resourceManager.GetString(key, CultureInfo.CurrentUICulture);
                        if (text != null)
                            break;
                    }
                }

                if (text == null && !s_frameworkStrings.TryGetValue(key, out text))
                    text = key;

                return s_placeholder.Replace(text, match =>
                {
                    int index = int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
                    return args != null && index < args.Length ? Convert.ToString(args[index], CultureInfo.InvariantCulture) : match.Value;
                });
            }
        }
    }
}
