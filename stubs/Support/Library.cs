// Stand-in for the support library's string helpers (Syrofen.Support.OOP.Library).
using System.Collections.Generic;
using System.Globalization;

namespace Syrofen.Support.OOP.Library
{
    public static class StringLibrary
    {
        /// <summary>
        /// Splits a comma separated line into trimmed tokens; a token in double quotes may hold
        /// commas, and "" inside it stands for one quote. Empty tokens are dropped.
        /// </summary>
        public static IList<string> TokenizeCsv(string line)
        {
            List<string> tokens = new List<string>();
            if (string.IsNullOrEmpty(line))
                return tokens;

            System.Text.StringBuilder token = new System.Text.StringBuilder();
            bool quoted = false;
            for (int i = 0; i <= line.Length; i++)
            {
                char c = i < line.Length ? line[i] : ',';
                if (quoted && c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                {
                    token.Append('"');
                    i++;
                }
                else if (c == '"' && i < line.Length)
                {
                    quoted = !quoted;
                }
                else if (c == ',' && (!quoted || i == line.Length))
                {
                    string value = token.ToString().Trim();
                    if (value.Length > 0)
                        tokens.Add(value);
                    token.Clear();
                }
                else
                {
                    token.Append(c);
                }
            }
            return tokens;
        }
    }

    public static class ToStringLibrary
    {
        public static string DoubleToFixedPointDecimal(double value, int precision, bool useGroupSeparator)
        {
            return value.ToString((useGroupSeparator ? "N" : "F") + precision, CultureInfo.InvariantCulture);
        }

        public static string IntegerToString(int value, bool useGroupSeparator, bool showPlusSign)
        {
            string text = value.ToString(useGroupSeparator ? "N0" : "D", CultureInfo.InvariantCulture);
            return showPlusSign && value > 0 ? "+" + text : text;
        }
    }
}
