// Stand-in for the support library's logging (Syrofen.Support.OOP.Logging): a logger that writes
// each message at or above its level to a text writer.
using System;
using System.IO;

namespace Syrofen.Support.OOP.Logging
{
    public enum OutputLevel
    {
        Debug,
        Verbose,
        Info,
        Warning,
        Error
    }

    public class ActionLogger
    {
        private readonly TextWriter m_writer;

        public ActionLogger(TextWriter writer, OutputLevel level)
        {
            m_writer = writer;
            Level = level;
        }

        public OutputLevel Level { get; set; }

        public void WriteMessage(OutputLevel level, string message)
        {
            if (level < Level)
                return;

            m_writer.WriteLine(level + ": " + message);
            m_writer.Flush();
        }
    }
}
