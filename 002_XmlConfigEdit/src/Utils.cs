/*
 * Static helpers for reading and writing named attributes on XML nodes and for walking up the WPF
 * visual tree. GetAttribute reports a missing attribute as an empty string, and
 * GetAttributeAsNumeric builds on that to give 0. SetAttribute either updates an existing
 * attribute or adds a new one.
 */
using System;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace XmlConfigEdit
{
    public class Utils
    {
        /// <summary>
        /// Returns attribute values
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attrName"></param>
        /// <returns></returns>
        static public string GetAttribute(XmlNode xmlNode, string attrName)
        {
            string ret = "";
            // GetNamedItem returns null when the attribute is absent, which gives the empty-string
            // result.
            XmlNode node = xmlNode.Attributes.GetNamedItem(attrName);
            if (node != null)
                ret = node.InnerText;

            return ret;
        }

        /// <summary>
        /// Set attribute values
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attrName"></param>
        /// <param name="attrValue"></param>
        static public void SetAttribute(XmlNode xmlNode, string attrName, string attrValue)
        {
            // A null node makes the call do nothing.
            if (xmlNode != null)
            {
                XmlNode node = xmlNode.Attributes.GetNamedItem(attrName);
                if (node == null)
                {
                    // Add new
                    XmlAttribute attr = xmlNode.OwnerDocument.CreateAttribute(attrName);
                    attr.Value = attrValue;
                    // The new attribute is put first among the node's attributes, ahead of any
                    // existing ones.
                    xmlNode.Attributes.Prepend(attr);
                }
                else
                {
                    // Set new value
                    node.Value = attrValue;
                }
            }
        }

        /// <summary>
        /// Returns attribute value as number
        /// </summary>
        /// <param name="xmlNode"></param>
        /// <param name="attrName"></param>
        /// <returns></returns>
        static public long GetAttributeAsNumeric(XmlNode xmlNode, string attrName)
        {
            var val = GetAttribute(xmlNode, attrName);
            long ret = 0;
            try
            {
                // Missing, blank and unparseable values all give 0: "42" gives 42, while "abc"
                // gives 0.
                if (!string.IsNullOrWhiteSpace(val))
                    ret = Convert.ToInt64(val);
            }
            catch (Exception) { }

            return ret;
        }

        /// <summary>
        /// Find parent
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="child"></param>
        /// <returns></returns>
        static public T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            // The child itself is never tested. The search starts at its visual parent and
            // recurses upward until it finds an ancestor of type T, or returns null at the top of
            // the tree.
            var parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null) return null;

            var parent = parentObject as T;
            if (parent != null)
            {
                return parent;
            }

            return FindParent<T>(parentObject);
        }
    }
}
