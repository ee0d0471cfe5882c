/*
 * Holds a key-to-text translation table loaded from a XAML resource dictionary file. It answers
 * lookups by upper-cased key and records keys that were missing.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System;

namespace KaraokeShell
{
    /// <summary>
    /// Language translation base class
    /// </summary>
    public class LanguageTranslation
    {
        // Language translations
        public bool NewTranslationRequired = false;

        private XDocument transDoc;
        public Dictionary<string, string> languageTranslations = new Dictionary<string, string>();
        public string foundResult = string.Empty;

        private XNamespace xmlNS = XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml/presentation");
        private XNamespace xNS = XNamespace.Get("http://schemas.microsoft.com/winfx/2006/xaml");
        private XNamespace systemNS = XNamespace.Get("clr-namespace:System;assembly=mscorlib");

        public void LoadTranslation(string resourceFile)
        {
            try
            {
                var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                using (var reader = XmlReader.Create(resourceFile, readerSettings))
                {
                    transDoc = XDocument.Load(reader);
                }
                // Load core strings
                var coreResources = transDoc.Descendants().Where(p => p.Name.LocalName == "String");
                foreach (var coreResource in coreResources)
                {
                    var coreKey = coreResource.Attributes().Single(p => p.Name.LocalName == "Key");
                    if (coreKey != null)
                    {
                        // A duplicate key makes Add throw; the empty catch below then ends loading
                        // and keeps the entries added so far.
                        languageTranslations.Add(coreKey.Value, coreResource.Value);
                    }
                }
            }
            catch (Exception) { }
        }

        public string Translate(string inputString)
        {
            // Keys are matched in upper case, so "Select library file" is looked up as "SELECT
            // LIBRARY FILE".
            string translateString = inputString.ToUpper();
            if (!languageTranslations.TryGetValue(translateString, out foundResult))
            {
                // The missing key is stored with the input text so later calls find it, and the
                // flag records that the table gained entries.
                NewTranslationRequired = true;
                languageTranslations.Add(translateString, inputString);
                return inputString;
            }
            else
            {
                return foundResult;
            }
        }

    }
}
