// Stand-in for the support library's path types (Syrofen.Support.OOP.FileSystem).
using System.IO;

namespace Syrofen.Support.OOP.FileSystem
{
    public class DirectoryPath
    {
        public DirectoryPath(string path)
        {
            Path = path;
        }

        public string Path { get; protected set; }

        public string GetFullPath()
        {
            return System.IO.Path.GetFullPath(Path);
        }

        public virtual bool GetExists()
        {
            return Directory.Exists(Path);
        }

        public override string ToString()
        {
            return Path;
        }
    }

    /// <summary>
    /// A file path; it is a DirectoryPath so that callers can take its full path through either.
    /// </summary>
    public class FilePath : DirectoryPath
    {
        public FilePath(string path)
            : base(path)
        {
        }

        public string GetDirectory()
        {
            return System.IO.Path.GetDirectoryName(GetFullPath());
        }

        public void ReplaceFileExtension(string extension)
        {
            Path = System.IO.Path.ChangeExtension(Path, extension);
        }

        public override bool GetExists()
        {
            return File.Exists(Path);
        }
    }

    public static class FileLibrary
    {
        /// <summary>
        /// Clears the read-only flag; a file that cannot be changed is left as it is.
        /// </summary>
        public static void SetReadWriteSafely(string fileName)
        {
            try
            {
                FileInfo info = new FileInfo(fileName);
                if (info.Exists && info.IsReadOnly)
                    info.IsReadOnly = false;
            }
            catch (IOException)
            {
            }
        }
    }
}
