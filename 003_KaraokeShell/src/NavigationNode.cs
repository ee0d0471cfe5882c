/*
 * Holds a name, a value and an attribute string. The constructor assigns all three, replacing the
 * empty-string defaults on the fields.
 */
using System;

namespace KaraokeShell
{
    public class NavigationNode
    {
        public NavigationNode(String sNodeName, String sNodeValue, String sNodeAttr)
        {
            this.nodeName = sNodeName;
            this.nodeValue = sNodeValue;
            this.nodeAttr = sNodeAttr;
        }
        public String nodeName = "";
        public String nodeValue = "";
        public String nodeAttr = "";
    }
}
