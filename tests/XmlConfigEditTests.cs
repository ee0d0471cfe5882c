/*
 * Tests XmlConfigEdit.Utils attribute reads and writes on an XmlNode, and BindableClass change
 * tracking, validation and copying through a small Item subclass. PropertyChanged and isModified
 * tell real changes apart from assignments of a value already held.
 */
using System.Collections.Generic;
using System.Xml;
using XmlConfigEdit;
using Xunit;

namespace KaraokeShell.Tests
{
    public class XmlConfigEditTests
    {
        /// <summary>
        /// Name and Count have no backing fields, and every accessor goes through the base Get and
        /// Set. An empty or null Name is the only error.
        /// </summary>
        class Item : XmlConfigEdit.BindableClass
        {
            public string Name { get { return Get<string>(); } set { Set(value); } }
            public int Count { get { return Get<int>(); } set { Set(value); } }

            public override string VerifyPropertyError(string propertyName)
            {
                return propertyName == "Name" && string.IsNullOrEmpty(Name) ? "Name is empty" : "";
            }
        }

        static XmlNode Field(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        [Theory]
        [InlineData("<F Step='5'/>", 5)]
        [InlineData("<F/>", 0)]
        [InlineData("<F Step='abc'/>", 0)]
        public void NumericAttributeFallsBackToZero(string xml, long expected)
        {
            // A missing attribute and one that does not parse as a number both give 0.
            Assert.Equal(expected, XmlConfigEdit.Utils.GetAttributeAsNumeric(Field(xml), "Step"));
        }

        [Fact]
        public void TypeEditSavesAttributesTheEditorsReadBack()
        {
            XmlNode field = Field("<F Type='String' Min='1'>7</F>");
            Assert.Equal("", XmlConfigEdit.Utils.GetAttribute(field, "Description"));

            XmlConfigEdit.Utils.SetAttribute(field, "Type", "Spinner");
            XmlConfigEdit.Utils.SetAttribute(field, "Step", "5");
            // A null node is accepted and changes nothing.
            XmlConfigEdit.Utils.SetAttribute(null, "Step", "6");

            // Type keeps its position with the new value, while the newly added Step attribute
            // comes first in the output.
            Assert.Equal("<F Step=\"5\" Type=\"Spinner\" Min=\"1\">7</F>", field.OuterXml);
        }

        [Fact]
        public void SetRaisesOnlyRealChangesAndMarksModified()
        {
            var item = new Item();
            var raised = new List<string>();
            item.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            // Assigning each property its default value, 0 and null, counts as no change.
            item.Count = 0;
            item.Name = null;
            Assert.False(item.isModified);

            item.Name = "a";
            item.Count = 2;
            // Repeating Name = "a" raises nothing, so only two events are recorded.
            item.Name = "a";
            Assert.Equal(new[] { "Name", "Count" }, raised);
            Assert.True(item.isModified);
        }

        [Fact]
        public void IsValidListsErrorsOfStoredPropertiesOnly()
        {
            var item = new Item();
            // A fresh Item counts as valid although its Name is null, since only stored properties
            // are checked.
            Assert.True(item.IsValid());

            item.Name = "a";
            item.Name = "";
            Assert.False(item.IsValid());
            Assert.Equal("Name is empty\r\n", item.Error);

            Assert.Equal("Name is empty", item["Name"]);
            // After the indexer is read, Error is empty again.
            Assert.Equal("", item.Error);
        }

        [Fact]
        public void CopyToRaisesAndMarksOnlyDifferingValues()
        {
            var source = new Item { Name = "a", Count = 2 };
            var target = new Item { Name = "a" };
            target.isModified = false;
            var raised = new List<string>();
            target.PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            source.CopyTo(target);
            // The target already holds Name "a", so only Count raises and counts as a change.
            Assert.Equal(new[] { "Count" }, raised);
            Assert.Equal(2, target.Count);
            Assert.True(target.isModified);

            target.isModified = false;
            source.CopyTo(target);
            // A second copy finds nothing different, so isModified stays false.
            Assert.False(target.isModified);
        }
    }
}
