// Stand-in for the support library's configuration reader (Syrofen.Support.OOP.Configuration):
// reads a plain text settings file of Key=Value lines; blank lines and lines starting with # are
// skipped, and keys are matched ignoring case.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Syrofen.Support.OOP.Configuration
{
    public interface IConfigurationReader
    {
        string ReadString(string key);
        bool ReadBoolean(string key, bool defaultValue);
        int ReadInteger(string key, int defaultValue);
        double ReadDouble(string key, double defaultValue);
    }

    public class ConfigurationReader : IConfigurationReader
    {
        private readonly Dictionary<string, string> m_values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ConfigurationReader(string settingsFile)
        {
            foreach (string line in File.ReadAllLines(settingsFile))
            {
                string trimmed = line.Trim();
                int separator = trimmed.IndexOf('=');
                if (trimmed.Length == 0 || trimmed.StartsWith("#") || separator <= 0)
                    continue;

                m_values[trimmed.Substring(0, separator).Trim()] = trimmed.Substring(separator + 1).Trim();
            }
        }

        public string ReadString(string key)
        {
            string value;
            return m_values.TryGetValue(key, out value) ? value : string.Empty;
        }

        public bool ReadBoolean(string key, bool defaultValue)
        {
            bool value;
            return bool.TryParse(ReadString(key), out value) ? value : defaultValue;
        }

        public int ReadInteger(string key, int defaultValue)
        {
            int value;
            return int.TryParse(ReadString(key), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }

        public double ReadDouble(string key, double defaultValue)
        {
            double value;
            return double.TryParse(ReadString(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : defaultValue;
        }
    }
}
