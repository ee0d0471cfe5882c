using System.Collections.Generic;
using System.Text;
using ICU4N.Text;

namespace KaraokeShell
{
    /// <summary>
    /// Turns any script into plain ASCII Latin text with ICU's "Any-Latin; Latin-ASCII"
    /// transliterator, e.g. "Привет" gives "Privet". Letters in dictionaryOverride are replaced by
    /// their own text instead.
    /// </summary>
    public class Transliterate
    {
        public static Dictionary<char, string> dictionaryOverride = new Dictionary<char, string>();

        private static Transliterator transliterator = Transliterator.GetInstance("Any-Latin; Latin-ASCII");
        private static object transliteratorLock = new object();
        private static Dictionary<int, string[]> characterBlocks = null;

        /// <summary>
        /// The transliteration of every character, by block: the key is the high byte, the array
        /// holds the 256 characters of that block. Built on first use.
        /// </summary>
        public static Dictionary<int, string[]> characters
        {
            get
            {
                if (characterBlocks == null)
                {
                    var blocks = new Dictionary<int, string[]>();
                    for (int block = 0; block < 256; block++)
                    {
                        string[] characterSet = new string[256];
                        for (int index = 0; index < 256; index++)
                        {
                            characterSet[index] = Latin(((char)((block << 8) + index)).ToString());
                        }
                        blocks.Add(block, characterSet);
                    }
                    characterBlocks = blocks;
                }
                return characterBlocks;
            }
        }

        public static string Unidecode(string text)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;

            // Runs of letters without an override are transliterated whole, so letters that
            // depend on their neighbours keep their context.
            StringBuilder result = new StringBuilder();
            int start = 0;
            string overrideText;
            for (int index = 0; index < text.Length; index++)
            {
                if (dictionaryOverride.TryGetValue(text[index], out overrideText))
                {
                    result.Append(Latin(text.Substring(start, index - start)));
                    result.Append(overrideText);
                    start = index + 1;
                }
            }
            result.Append(Latin(text.Substring(start)));
            return result.ToString();
        }

        private static string Latin(string text)
        {
            if (text.Length == 0)
                return text;

            // One transliterator instance serves every thread, so calls are made one at a time.
            lock (transliteratorLock)
            {
                return transliterator.Transliterate(text);
            }
        }
    }
}
