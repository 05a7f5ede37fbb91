using System;
using System.IO;

namespace HAUtility.LangLib
{
    /// <summary>
    /// Texts by id in the current language, read from Lang/&lt;Language&gt;.txt beside the library:
    /// one text a line, its id, a tab, then the text.
    /// </summary>
    public class MultilingualOperation
    {
        public static string Language { get; set; }

        /// <summary>
        /// An id without a text, or a language without a file, gives an empty string.
        /// </summary>
        public static string GetText(int textID)
        {
            string path = Path.Combine(HAEnvironment.HA_HOME_PATH, "Lang", Language + ".txt");
            if (!File.Exists(path))
            {
                return string.Empty;
            }

            string prefix = textID + "\t";
            foreach (string line in File.ReadLines(path))
            {
                if (line.StartsWith(prefix, StringComparison.Ordinal))
                {
                    return line.Substring(prefix.Length);
                }
            }
            return string.Empty;
        }
    }
}
