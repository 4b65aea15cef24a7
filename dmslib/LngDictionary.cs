using System.Collections.Generic;
using System.IO;

namespace dct
{
    /// <summary>
    /// Texts of one language, read from a file of key=value lines.
    /// </summary>
    public class LngDictionary
    {
        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        public LngDictionary(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                int i = line.IndexOf('=');
                if (i > 0)
                    texts[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
        }

        // Gives the key itself when the file lacks it.
        public string Translate(string key)
        {
            return texts.TryGetValue(key, out string text) ? text : key;
        }
    }
}
