using System.Xml;
using System.Xml.Linq;

namespace KaraokeShell
{
    public class XMLUtils
    {
        /// <summary>
        /// Creates the elements of a simple element path that are missing and sets the last one's
        /// text. The path is taken from the document root whatever its form: "//Common/Port",
        /// "/Configuration/Common/Port", "Configuration/Common/Port" and "/Common/Port" all give
        /// &lt;Configuration&gt;&lt;Common&gt;&lt;Port&gt; when the root is &lt;Configuration&gt;.
        /// </summary>
        public static void CreateNodeFromXPath(XmlDocument xmlDoc, string xpath, string value)
        {
            XmlNode node = xmlDoc.DocumentElement;
            string[] names = xpath.Trim('/').Split('/');
            for (int i = 0; i < names.Length; i++)
            {
                // A path may name the root itself first; it is not created again under it.
                if (i == 0 && names[i] == node.Name)
                    continue;

                XmlNode child = node.SelectSingleNode(names[i]);
                if (child == null)
                    child = node.AppendChild(xmlDoc.CreateElement(names[i]));
                node = child;
            }
            node.InnerText = value;
        }

        /// <summary>
        /// A missing child element gives defaultValue.
        /// </summary>
        public static string GetXNodeValue(XElement parent, string name, string defaultValue)
        {
            XElement node = parent.Element(name);
            if (node == null)
                return defaultValue;
            return node.Value;
        }

        /// <summary>
        /// The child element is added when missing.
        /// </summary>
        public static void SetXNodeValue(XElement parent, string name, string value)
        {
            parent.SetElementValue(name, value);
        }
    }
}
