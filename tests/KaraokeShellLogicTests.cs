/*
 * Calls the licence check, XMLUtils.CreateNodeFromXPath and the Transliterate tables directly. The
 * transliteration tests change the shared static dictionaryOverride, and they clear it in finally
 * so that a failed assertion leaves no override behind for later tests.
 */
using System.Xml;
using Xunit;

namespace KaraokeShell.Tests
{
    /// <summary>
    /// The shell's logic that runs without WPF or App: the licence check, the config node
    /// creation and the transliteration.
    /// </summary>
    public class KaraokeShellLogicTests
    {
        [Fact]
        public void LicenceCheckRefusesKeysThatAreNoLicence()
        {
            // The three keys are an empty string, plain text and a long run of one letter, and
            // each of them must be refused.
            foreach (var key in new[] { "", "not a licence key", new string('A', 128) })
                Assert.False(new Tulhuur().TulhuurShalgah(key));
        }

        /// <summary>
        /// The paths differ in their leading slashes and in whether Configuration is named. In
        /// every case the existing Common element and its Template child must survive, and Common
        /// must not be duplicated.
        /// </summary>
        [Theory]
        [InlineData("//Common/PortNumber")]
        [InlineData("/Configuration/Announcing/Singer/TextColor")]
        [InlineData("Configuration/Queue/RequestName")]
        [InlineData("//Configuration/Common/AdminLoginTry")]
        public void CreateNodeFromXPathAddsTheMissingElementsUnderTheRoot(string xpath)
        {
            var doc = new XmlDocument();
            doc.LoadXml("<Configuration><Common><Template>Default</Template></Common></Configuration>");

            XMLUtils.CreateNodeFromXPath(doc, xpath, "8");

            Assert.Equal("8", doc.SelectSingleNode(xpath).InnerText);
            Assert.Equal("Default", doc.SelectSingleNode("/Configuration/Common/Template").InnerText);
            Assert.Single(doc.DocumentElement.SelectNodes("Common"));
        }

        [Fact]
        public void UnidecodeTransliteratesToAsciiAndTakesOverridesFirst()
        {
            Assert.Equal("Privet, Anna-Lena", Transliterate.Unidecode("Привет, Änna-Lena"));
            // characters is indexed by the high byte and then the low byte of the code point, so
            // U+041F, Cyrillic П, sits at [0x04][0x1F].
            Assert.Equal("P", Transliterate.characters[0x04][0x1F]);
            Transliterate.dictionaryOverride.Add('Ä', "Ae");
            try
            {
                Assert.Equal("Privet, Aenna-Lena", Transliterate.Unidecode("Привет, Änna-Lena"));
            }
            finally
            {
                Transliterate.dictionaryOverride.Clear();
            }
        }

        [Fact]
        public void OverrideRowsWithTheSameFirstLetterLetTheLaterRowWin()
        {
            // Both rows map Ä, and after UpdateCustomDictionary the second row's Ae is what
            // Unidecode uses.
            var table = new TransliterateOverride();
            table.Add(new TransliterateVM { OrigLetter = "\u00C4", TransLetter = "A" });
            table.Add(new TransliterateVM { OrigLetter = "\u00C4", TransLetter = "Ae" });
            try
            {
                table.UpdateCustomDictionary();
                Assert.Equal("Aenna", Transliterate.Unidecode("\u00C4nna"));
            }
            finally
            {
                Transliterate.dictionaryOverride.Clear();
            }
        }
    }
}
