/*
 * Plain data holder with public fields and no behavior: an XML node together with its name, path,
 * a CDATA flag, a default value, a new value and a change flag that starts false.
 */
namespace XmlConfigEdit
{
    //===========================================================================================================
    // Class to contain Xml Config Nodes
    //===========================================================================================================
    /// <summary>
    /// Xml Nodes class
    /// </summary>
    public class xmlConfigNodes
    {
        public System.Xml.XmlNode xmlNode;
        public bool isChanged = false;
        public string nodeName = "";
        public string path = "";
        public bool isCDATA = false;
        public string defaultVal = "";
        public string newVal = "";
    }
}
