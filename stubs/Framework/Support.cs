// Stand-in for the data-integration framework's support types (Syrofen.DataIntegration.Support):
// time options, ID list helpers, time stamps and the archive settings of a file destination.
using System;
using System.Collections.Generic;
using System.Globalization;

using Syrofen.Support.OOP.Configuration;
using Syrofen.Support.OOP.FileSystem;
using Syrofen.Support.OOP.Library;
using Syrofen.Support.Support;

namespace Syrofen.DataIntegration.Support
{
    public enum DataExchangeTimeOption
    {
        Default,
        StartTime,
        EndTime,
        AllTimes
    }

    public static class SupportLibrary
    {
        /// <summary>
        /// The option of that name, ignoring case; an empty or unknown name is Default.
        /// </summary>
        public static DataExchangeTimeOption GetDataExchangeTimeOption(string timeOption)
        {
            DataExchangeTimeOption option;
            if (!string.IsNullOrWhiteSpace(timeOption) && Enum.TryParse(timeOption.Trim(), true, out option) && Enum.IsDefined(typeof(DataExchangeTimeOption), option))
                return option;
            return DataExchangeTimeOption.Default;
        }

        /// <summary>
        /// The IDs that are whole numbers below the limit, in their order; others are left out.
        /// </summary>
        public static IList<int> StringIDArrayToIntList(string[] ids, int limit)
        {
            List<int> result = new List<int>();
            foreach (string id in ids)
            {
                int value;
                if (int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out value) && value < limit)
                    result.Add(value);
            }
            return result;
        }

        /// <summary>
        /// The first list followed by the entries of the second that the first does not hold.
        /// </summary>
        public static IList<int> CombineIntLists(IList<int> first, IList<int> second)
        {
            List<int> result = new List<int>(first);
            HashSet<int> seen = new HashSet<int>(first);
            foreach (int value in second)
            {
                if (seen.Add(value))
                    result.Add(value);
            }
            return result;
        }

        public static string GetOffsetTimeStampFromTimeInSeconds(int timeInSeconds, long startDateTimeInTicks, string format)
        {
            return new DateTime(startDateTimeInTicks).AddSeconds(timeInSeconds).ToString(format, CultureInfo.InvariantCulture);
        }
    }

    public interface IFileArchiverSettings
    {
        bool EnableArchive { get; }
        DirectoryPath ArchiveDirectory { get; }
        IList<string> FileExtensionsToArchive { get; }
        bool EnableUTCTimeStamp { get; }
        DirectoryPath SourceDirectory { get; }
        FilePath SourceFile { get; }
        FilePath EssentialFile { get; }
        string EssentialFileNotFoundTextManagerKey { get; }
        bool CheckForEssentialFileExtension { get; }
        string EssentialFileExtensionNotIncludedKey { get; }
    }

    /// <summary>
    /// Archive settings for an exported file: the file itself is the one to archive.
    /// </summary>
    public class FileDestinationArchiveOptions : IFileArchiverSettings
    {
        public FileDestinationArchiveOptions(IConfigurationReader configurationReader, DirectoryPath sourceDirectory, FilePath sourceFile)
        {
            EnableArchive = configurationReader.ReadBoolean(TextManager.Current["hdi_EnableArchive"], false);
            ArchiveDirectory = new DirectoryPath(configurationReader.ReadString(TextManager.Current["hdi_ArchiveDirectory"]));
            FileExtensionsToArchive = new List<string>();
            foreach (string extension in StringLibrary.TokenizeCsv(configurationReader.ReadString(TextManager.Current["hdi_FileExtensionsToArchive"])))
                FileExtensionsToArchive.Add(extension.TrimStart('.'));
            EnableUTCTimeStamp = configurationReader.ReadBoolean(TextManager.Current["hdi_EnableUTCTimeStamp"], false);
            SourceDirectory = sourceDirectory;
            SourceFile = sourceFile;
        }

        public bool EnableArchive { get; private set; }
        public DirectoryPath ArchiveDirectory { get; private set; }
        public IList<string> FileExtensionsToArchive { get; private set; }
        public bool EnableUTCTimeStamp { get; private set; }
        public DirectoryPath SourceDirectory { get; private set; }
        public FilePath SourceFile { get; private set; }

        public FilePath EssentialFile
        {
            get { return SourceFile; }
        }

        public string EssentialFileNotFoundTextManagerKey
        {
            get { return "hdi_LogMessage_ArchiveEssentialFileNotFound"; }
        }

        /// <summary>
        /// Only when extensions are listed must the exported file's be among them.
        /// </summary>
        public bool CheckForEssentialFileExtension
        {
            get { return FileExtensionsToArchive.Count > 0; }
        }

        public string EssentialFileExtensionNotIncludedKey
        {
            get { return "hdi_LogMessage_ArchiveEssentialFileExtensionNotIncluded"; }
        }
    }
}
