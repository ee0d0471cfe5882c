/*
 * Splits entity names into artist, album and song according to a format template, and derives sort
 * keys by stripping a leading prefix. ParseEntityName scans the template for up to three {KEYWORD}
 * placeholders and the literal text around them. It then walks the name using those literals as
 * separators and hands each piece to IdentifyKeyword, which writes the matching public field.
 * SortAsParser is static and keeps its prefix pattern in static fields shared by all callers.
 */
using System;
using System.Windows;

namespace KaraokeShell
{
    public class Utils
    {
        /// <summary>
        /// These fields hold the results of the last ParseEntityName call and are reset to empty at
        /// its start.
        /// </summary>
        public string artistName = "";
        public string albumName = "";
        public string songName = "";
        public Utils()
        {
        }

        //
        // support for song name parsing
        //

        public bool ParseEntityName(string nameFormat, string entityName)
        {
            bool result = true;
            string k1 = "", k2 = "", k3 = "", v1 = "", v2 = "", v3 = "", s1 = "", s2 = "", s3 = "", sp = "", sn = "";
            int i;
            int n = 0;
            // reset return values
            artistName = "";
            albumName = "";
            songName = "";
            try {
                // A blank format puts the whole name into artistName and counts as success.
                if (string.IsNullOrWhiteSpace(nameFormat))
                {
                    artistName = entityName;
                    return true;
                }

                i = nameFormat.IndexOf('{');
                if (i < 0)
                {
                    App.logWriter.WriteLog(string.Format("Name format [{0}] is not valid, missing keyword {{", nameFormat));
                    return false;
                }
                n = nameFormat.IndexOf('}', i);
                if (n < 0)
                {
                    App.logWriter.WriteLog(string.Format("Name format [{0}] is not valid, missing keyword }}", nameFormat));
                    return false;
                }
                // k1 keeps the braces, for example "{Artist}", and sp is any literal text before
                // it.
                k1 = nameFormat.Substring(i, n - i + 1);
                sp = nameFormat.Substring(0, i);
                // optional keyword 2
                i = nameFormat.IndexOf('{', n);
                // For example, for the format "{Artist} - {Song}" the second '{' is at 11, so s1 =
                // " - " (positions 8 to 10) and k2 = "{Song}". Two keywords with no text between
                // them are rejected, because the first value would have no end.
                if (i > 0)
                {
                    s1 = nameFormat.Substring(n + 1, i - n - 1);
                    if (s1 == "")
                    {
                        App.logWriter.WriteLog(string.Format("Keywords must be seperated with token, format : {0}", nameFormat));
                        return false;
                    }
                    n = nameFormat.IndexOf('}', i);
                    if (n < 0)
                    {
                        App.logWriter.WriteLog(string.Format("Name format [{0}] is not valid, missing keyword }}", nameFormat));
                        return false;
                    }
                    k2 = nameFormat.Substring(i, n - i + 1);
                    i = nameFormat.IndexOf('{', n);
                    if (i > 0)
                    {
                        s2 = nameFormat.Substring(n + 1, i - n - 1);
                        if (s2 == "")
                        {
                            App.logWriter.WriteLog(string.Format("Keywords must be seperated with token, format : {0}", nameFormat));
                            return false;
                        }
                        n = nameFormat.IndexOf('}', i);
                        if (n < 0)
                        {
                            App.logWriter.WriteLog(string.Format("Name format [{0}] is not valid, missing keyword }}", nameFormat));
                            return false;
                        }
                        k3 = nameFormat.Substring(i, n - i + 1);
                    }
                }
                // sn is the text after the last keyword and bounds only the third value. With one
                // or two keywords, the last value runs to the end of the name.
                sn = nameFormat.Substring(n+1);
                // end of optional keyword
                i = 0;
                // The prefix is matched at its first occurrence anywhere in the name, and parsing
                // starts right after it. A whitespace-only prefix is ignored.
                if (!string.IsNullOrWhiteSpace(sp))
                {
                    i = entityName.IndexOf(sp);
                    if (i < 0)
                    {
                        App.logWriter.WriteLog(string.Format("Prefix [{0}] could not be found in {1}", sp, entityName));
                        return false;
                    }
                    i += sp.Length;
                }
                if (string.IsNullOrWhiteSpace(s1))
                {
                    v1 = entityName.Substring(i);
                    return IdentifyKeyword(k1, v1);
                }
                n = 0;
                n = entityName.IndexOf(s1, i);
                if (n < 0)
                {
                    App.logWriter.WriteLog(string.Format("Seperator [{0}] could not be found in {1}", s1, entityName));
                    return false;
                }
                v1 = entityName.Substring(i, n - i);
                // A value that ends at a separator must not be blank; only the last, unbounded
                // value may be.
                if (string.IsNullOrWhiteSpace(v1))
                {
                    App.logWriter.WriteLog(string.Format("Keyword [{0}] parsed value is empty!", k1));
                    return false;                    
                }
                if (string.IsNullOrWhiteSpace(k2)) {
                    return IdentifyKeyword(k1, v1);
                }
                // Continuing the example with "Queen - Bohemian Rhapsody": " - " is found at 5, so
                // v1 = "Queen", and parsing resumes at 8, where the remainder "Bohemian Rhapsody"
                // becomes v2.
                i = n + s1.Length;
                if (string.IsNullOrWhiteSpace(s2))
                {
                    v2 = entityName.Substring(i);
                    return IdentifyKeyword(k1, v1) && IdentifyKeyword(k2, v2);
                }
                n = entityName.IndexOf(s2, i);
                if (n < 0)
                {
                    App.logWriter.WriteLog(string.Format("Seperator [{0}] could not be found in {1}", s2, entityName));
                    return false;
                }
                v2 = entityName.Substring(i, n - i);
                if (string.IsNullOrWhiteSpace(v2))
                {
                    App.logWriter.WriteLog(string.Format("Keyword [{0}] parsed value is empty!", k2));
                    return false;                    
                }
                if (string.IsNullOrWhiteSpace(k3))
                {
                    return IdentifyKeyword(k1, v1) && IdentifyKeyword(k2, v2);
                }
                i = n + s2.Length;
                if (string.IsNullOrWhiteSpace(sn))
                {
                    v3 = entityName.Substring(i);
                    return IdentifyKeyword(k1, v1) && IdentifyKeyword(k2, v2) && IdentifyKeyword(k3, v3);
                }
                n = entityName.IndexOf(sn, i);
                if (n < 0)
                {
                    App.logWriter.WriteLog(string.Format("Seperator [{0}] could not be found in {1}", sn, entityName));
                    return false;
                }
                v3 = entityName.Substring(i, n - i);
                if (string.IsNullOrWhiteSpace(v3))
                {
                    App.logWriter.WriteLog(string.Format("Keyword [{0}] parsed value is empty!", k3));
                    return false;                    
                }
                return IdentifyKeyword(k1, v1) && IdentifyKeyword(k2, v2) && IdentifyKeyword(k3, v3);
            } catch (Exception ex)
            {
                // Any exception, for example from a null entityName with a non-blank format, is
                // logged and reported as false.
                result = false;
                App.logWriter.WriteLog(string.Format("Entity name parsing error! Name Format : {0}, Entity Name : {1}, Error : {2}", nameFormat, entityName, ex.Message));
            }
            return result;
        }

        private bool IdentifyKeyword(string keyword, string value)
        {
            // Keywords match regardless of case, so {artist} and {ARTIST} both fill artistName,
            // and values are trimmed. Because the calls are joined with &&, an unknown keyword
            // fails the parse after the earlier keywords may already be stored.
            switch (keyword.ToUpper())
            {
                case "{ARTIST}":
                    artistName = value.Trim();
                    break;
                case "{ALBUM}":
                    albumName = value.Trim();
                    break;
                case "{SONG}":
                    songName = value.Trim();
                    break;
                default:
                    App.logWriter.WriteLog(string.Format("Name parsing, Unknown keyword : {0}", keyword));
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Built once from the first call's sortAsPrefixes and shared by every later call; while it
        /// is non-empty, later sortAsPrefixes arguments are not read.
        /// </summary>
        static string prefixesRegex = string.Empty;
        static bool validPrefixes = false;

        public static string SortAsParser(string entityName, string sortAsPrefixes)
        {
            string[] parsedPrefixes;
            // A list "The,A" gives the pattern ^(The|A), anchored at the start of the name and
            // matched ignoring case.
            if (prefixesRegex.IsEmpty()) {
                prefixesRegex = "^(";
                parsedPrefixes = sortAsPrefixes.Split(',');
                foreach (var prefix in parsedPrefixes)
                {
                    prefixesRegex += prefix+"|";
                    validPrefixes = true;
                }
                prefixesRegex = prefixesRegex.TrimEnd('|');
                prefixesRegex += ")";
            }

            if (validPrefixes) {
                System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(prefixesRegex, System.Text.RegularExpressions.RegexOptions.IgnoreCase); 
                if (r.IsMatch(entityName)) {
                    System.Text.RegularExpressions.Match m = r.Match(entityName);
                    // "The Beatles" matches "The" (length 3), so the rest, " Beatles", is trimmed
                    // to "Beatles". A name with no match comes back unchanged.
                    return entityName.Substring(m.Length).TrimStart();
                }
            }
            return entityName;
        }

    }
}
