/*
 * Builds an editing window for one XML element named on the command line and writes edited values
 * back to the same file. The constructor checks the arguments, optionally sets a theme, and calls
 * BuildConfigWindow. BuildConfigWindow loads the document and has LoadConfigGroups walk it depth
 * first: elements with element children become nested expanders holding a three-column grid, and
 * leaf elements become a label plus an editor that LoadConfigGroupParams picks from the Type
 * attribute. Each editor is kept in uiXML with an xmlConfigNodes record in its Tag. Save and
 * Default walk that list, and a window hook answers an added About menu item.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.IO;
using MahApps.Metro;
using System.Windows.Interop;
using System.Runtime.InteropServices;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for ConfigEdit.xaml
    /// </summary>
    public partial class ConfigEdit : MahApps.Metro.Controls.MetroWindow
    {
        #region Declarations

        /// <summary>
        /// Win32 system-menu calls that configWindow_Loaded uses to add the About entry.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool AppendMenu(IntPtr hMenu, int uFlags, int uIDNewItem,
            string lpNewItem);

        [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool InsertMenu(IntPtr hMenu, int uPosition, int uFlags,
            int uIDNewItem, string lpNewItem);

        /// <summary>
        /// Win32 message and menu-flag values. For WM_SYSCOMMAND, wParam carries the menu item's
        /// command id, which WndProc compares with SYSMENU_ABOUT_ID.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x112;
        private const int MF_STRING = 0x0;
        private const int MF_SEPARATOR = 0x800;

        /// <summary>
        /// Public flag set to true whenever Save is clicked, before any value is written. Nothing
        /// here clears it again.
        /// </summary>
        public bool isConfigChanged = false;

        /// <summary>
        /// Loaded once by BuildConfigWindow. The editors' xmlConfigNodes records point at nodes
        /// inside this instance, and Save writes this same instance back to xmlConfigFile.
        /// </summary>
        private XmlDocument configXml = new XmlDocument();
        /// <summary>
        /// First Expander created during the walk, which is the first group under the start node.
        /// BuildConfigWindow opens it after building.
        /// </summary>
        private Expander rootGroup = null;
        /// <summary>
        /// Extra left margin in pixels added per nesting level, so a group two levels deep starts
        /// at 60.
        /// </summary>
        private int subGroupIndent = 30;
        /// <summary>
        /// Every editor built, in document order. Save and Default iterate it, and each entry's Tag
        /// holds its xmlConfigNodes record.
        /// </summary>
        private IList<Control> uiXML = new List<Control>();

        /// <summary>
        /// Path of the loaded file, set by BuildConfigWindow and reused as the Save target.
        /// </summary>
        public string xmlConfigFile = "";

        #endregion Declarations

        #region Constructor
        public ConfigEdit()
        {
            InitializeComponent();
            // args[0] is the program itself. args[1] is the XML file, args[2] the XPath of the
            // start node, and args[3] and args[4] an optional theme and accent name.
            string[] args = Environment.GetCommandLineArgs();

            // With fewer than two user arguments, only a usage label is shown and no document is
            // loaded, so uiXML stays empty.
            if (args.Length < 3)
            {
                Label errorLabel = new Label();
                errorLabel.Content = "Usage : XmlConfigEdit.exe XmlFile NodeName";
                GroupStackPanel.Children.Add(errorLabel);
                return;
            }

            if (File.Exists(args[1]) == false)
            {
                Label errorLabel = new Label();
                errorLabel.Content = string.Format("File not exists : {0}", args[1]);
                GroupStackPanel.Children.Add(errorLabel);
                return;
            }

            // Theme and accent are read only when more than three arguments are present. Any
            // exception while reading or applying them is written to the console, and the window
            // keeps its default style.
            if (args.Length > 3)
            {
                try
                {
                    string themeName = args[3];
                    string accentName = args[4];

                    AppTheme theme = ThemeManager.GetAppTheme(themeName);
                    Accent accent = ThemeManager.GetAccent(accentName);

                    ThemeManager.ChangeAppStyle(Application.Current, accent, theme);
                }
                catch (Exception xEx)
                {
                    Console.WriteLine(string.Format("Theme set error : {0}", xEx.InnerException));
                }
            }

            // The file name is appended to the title only when at least one editor was built, so
            // an empty or failed load keeps the plain title.
            BuildConfigWindow(args[1], args[2]);
            if (uiXML.Count > 0)
            {
                this.Title += "-" + args[1];
            }

        }
        #endregion Constructor

        #region Public Methods

        /// <summary>
        /// When loading or building throws, the error is shown in the panel, the Default and Save
        /// buttons are disabled, and the method returns false. Otherwise it returns true, even if
        /// the start node had no element children.
        /// </summary>
        public bool BuildConfigWindow(string xmlFile, string rootNode)
        {
            bool completed = true;
            try
            {
                xmlConfigFile = xmlFile;
                // With no resolver, external DTDs and entities referenced by the file are not
                // fetched while loading.
                configXml.XmlResolver = null;
                configXml.Load(xmlFile);
                // rootNode is an XPath used both to find the start node and as the prefix of every
                // editor's path. If it matches nothing, the null node throws inside LoadConfigGroups
                // and lands in the catch below.
                LoadConfigGroups(rootNode,
                    configXml.SelectSingleNode(rootNode),
                    GroupStackPanel,
                    null,
                    0, 0);

                // Opens only the first group; nested and later groups start collapsed.
                if (rootGroup != null)
                {
                    rootGroup.IsExpanded = true;
                }
            }
            catch (Exception xEX)
            {
                btnDefault.IsEnabled = false;
                btnSave.IsEnabled = false;
                Label errorLabel = new Label();
                errorLabel.Content = string.Format("XML file [{0}] read error.\n {1}", xmlFile, xEX.Message);
                GroupStackPanel.Children.Add(errorLabel);
                completed = false;
            }

            return completed;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Recursively turns each element child into either a group (an Expander with its own grid)
        /// or a labelled editor row in parentGroup, or in parentPanel for values directly under the
        /// root. rowID is the grid row for the first child and is advanced once per element.
        /// </summary>
        private bool LoadConfigGroups(string xPath,
                                          XmlNode rootNode,
                                          StackPanel parentPanel,
                                          Grid parentGroup,
                                          int rowID,
                                          int leftIndent)
        {
            // Each group child rebuilds xNodePath from the unchanged xPath, so siblings never pick
            // up each other's segments. Leaf rows use xPath directly.
            string xNodePath = xPath;
            // Only element children are visited; text, comments and attributes are skipped here.
            XmlNodeList configItems = rootNode.SelectNodes("*");
            foreach (XmlNode childNode in configItems)
            {
                // Empty elements such as <Port/>, and elements holding only text or comments, both
                // end up as editor rows.
                if (childNode.HasChildNodes)
                {
                    // An element counts as a group if it has an element child, even between
                    // comments. Otherwise it is a leaf value.
                    if (childNode.SelectSingleNode("*") != null)
                    {
                        #region Sub Node
                        // Each group becomes an Expander whose content is a StackPanel holding a
                        // grid. That grid receives this element's children on the recursive call
                        // below.
                        Expander newGroup = new Expander();
                        if (rootGroup == null)
                        {
                            rootGroup = newGroup;
                        }

                        newGroup.HorizontalAlignment = HorizontalAlignment.Stretch;
                        newGroup.MinHeight = 30;
                        newGroup.VerticalAlignment = VerticalAlignment.Top;
                        newGroup.Header = GetAttribute(childNode, "Name");
                        newGroup.Margin = new Thickness(leftIndent, 0, 0, 0);

                        // Example with xPath "/config": <Db Name="Main"> gives path
                        // /config/Db[@Name="Main"] and header "Db - Main". <Db> without a Name
                        // gives /config/Db and header "Db".
                        if (string.IsNullOrWhiteSpace(newGroup.Header.ToString()))
                        {
                            xNodePath = string.Format("{0}/{1}", xPath, childNode.Name);
                            newGroup.Header = childNode.Name;
                        }
                        else
                        {
                            xNodePath = string.Format("{0}/{1}[@Name=\"{2}\"]", xPath, childNode.Name, newGroup.Header);
                            newGroup.Header = childNode.Name + " - " + newGroup.Header;
                        }

                        // The Description attribute becomes the tooltip; a blank or missing one
                        // sets none.
                        string groupTip = GetAttribute(childNode, "Description");
                        if (!string.IsNullOrWhiteSpace(groupTip))
                        {
                            newGroup.ToolTip = groupTip;
                        }

                        StackPanel newPanel = new StackPanel();
                        newPanel.HorizontalAlignment = HorizontalAlignment.Stretch;
                        newGroup.Content = newPanel;

                        // Inside a parent group, the expander takes its own grid row and spans all
                        // three columns. At the top level it is simply stacked in the panel.
                        if (parentGroup != null)
                        {
                            Grid.SetColumn(newGroup, 0);
                            Grid.SetRow(newGroup, rowID);
                            Grid.SetColumnSpan(newGroup, 3);
                            parentGroup.Children.Add(newGroup);
                        }
                        else
                        {
                            parentPanel.Children.Add(newGroup);
                        }

                        Grid groupGrid = new Grid();
                        groupGrid.ShowGridLines = false;
                        groupGrid.VerticalAlignment = VerticalAlignment.Center;
                        ColumnDefinition colDef;
                        RowDefinition rowDef;

                        // Column 1 - Labels 30%
                        colDef = new ColumnDefinition();
                        // Star widths are proportional, so labels, editors and the right margin
                        // split the width 30:65:5 at any window size.
                        colDef.Width = new GridLength(30, GridUnitType.Star);
                        groupGrid.ColumnDefinitions.Add(colDef);

                        // Column 2 - Controls 65%
                        colDef = new ColumnDefinition();
                        colDef.Width = new GridLength(65, GridUnitType.Star);
                        groupGrid.ColumnDefinitions.Add(colDef);

                        // Column 3 - Empty 5%
                        colDef = new ColumnDefinition();
                        colDef.Width = new GridLength(5, GridUnitType.Star);
                        groupGrid.ColumnDefinitions.Add(colDef);

                        // Adds one content-sized row per element child. The recursive call
                        // advances rowID once per element, so row n holds the nth element child,
                        // whether it is a group or a value.
                        for (int i = 0; i < childNode.ChildNodes.Count; i++)
                        {
                            if (childNode.ChildNodes[i].NodeType == XmlNodeType.Element)
                            {
                                rowDef = new RowDefinition();
                                rowDef.Height = new GridLength(30, GridUnitType.Auto);
                                groupGrid.RowDefinitions.Add(rowDef);
                            }
                        }

                        newPanel.Children.Add(groupGrid);

                        #endregion Sub Node

                        // Children start at row 0 of the new grid and are indented one more step.
                        LoadConfigGroups(xNodePath, childNode, newPanel, groupGrid, 0, leftIndent + subGroupIndent);

                    }
                    else
                    {
                        #region Sub Node Child
                        // Leaves go into the enclosing grid at rowID. At the top level parentGroup
                        // is null, so they go into the StackPanel, where the row and column
                        // settings have no effect.
                        LoadConfigGroupParams(xPath, childNode, parentGroup ?? (Panel)parentPanel, rowID);
                        #endregion Sub Node Child
                    }
                }
                else
                {
                    LoadConfigGroupParams(xPath, childNode, parentGroup ?? (Panel)parentPanel, rowID);
                }
                // Advanced for every element, groups included, so each child gets its own row.
                ++rowID;
            }

            // Always returns true; failures reach BuildConfigWindow as exceptions.
            return true;
        }

        /// <summary>
        /// Adds a label in column 0 and an editor in column 1 for one leaf element; in the root's
        /// stack panel they are stacked. The Type attribute picks the editor.
        /// </summary>
        private void LoadConfigGroupParams(string xPath, XmlNode subNode, Panel groupGrid, int rowID)
        {
            if (subNode != null)
            {
                #region Configure Controls
                // This record is kept in the editor's Tag. defaultVal and newVal both start as the
                // node's current text and isChanged starts false; Save reads newVal and isChanged.
                xmlConfigNodes configNode = new xmlConfigNodes();
                configNode.nodeName = subNode.Name;
                configNode.defaultVal = subNode.InnerText;
                configNode.newVal = configNode.defaultVal;
                configNode.isChanged = false;
                // The path is the parent path plus the element name. Any [@Name] predicate
                // comes only from the enclosing groups, so siblings can share a path; Save writes
                // to xmlNode itself.
                configNode.path = string.Format("{0}/{1}", xPath, subNode.Name);
                configNode.xmlNode = subNode;
                configNode.isCDATA = (subNode.NodeType == XmlNodeType.CDATA);

                Label newLabel = new Label();
                newLabel.Content = subNode.Name;
                newLabel.Margin = new Thickness(20, 0, 0, 0);
                newLabel.HorizontalContentAlignment = HorizontalAlignment.Right;
                newLabel.VerticalAlignment = VerticalAlignment.Center;
                newLabel.Margin = new Thickness(0, 2, 10, 2);
                Grid.SetColumn(newLabel, 0);
                Grid.SetRow(newLabel, rowID);

                // Type is matched without regard to case, so "numeric" becomes NUMERIC. A missing
                // attribute gives an empty string and falls to the default string editor.
                string xmlParamType = GetAttribute(subNode, "Type").ToUpper();

                BaseEditor newControl = null;
                // Check the param Type
                switch (xmlParamType)
                {
                    case "DATE":
                        newControl = new DateEditor { Text = subNode.InnerText };
                        break;
                    case "NUMERIC":
                        newControl = new NumberEditor { Text = subNode.InnerText };
                        break;
                    case "CHOICE":
                        // Choices is passed on as the raw attribute text.
                        newControl = new ChoiceEditor { Choices = GetAttribute(subNode, "Choices"), Text = subNode.InnerText };
                        break;
                    case "CHECK":
                        // Checked only when the trimmed text is exactly "1", so "true" or "yes"
                        // show unchecked.
                        newControl = new CheckEditor { isChecked = (subNode.InnerText.Trim() == "1") };
                        break;
                    case "RANGE":
                        // Empty or non-numeric text shows as 0, as in MainWindow. A missing Min or
                        // Max becomes 0.
                        newControl = new RangeEditor
                        {
                            RangeMin = GetAttributeAsNumeric(subNode, "Min"),
                            RangeMax = GetAttributeAsNumeric(subNode, "Max"),
                            RangeVal = long.TryParse(subNode.InnerText, out long rangeVal) ? rangeVal : 0
                        };
                        break;
                    case "SPINNER":
                        newControl = new SpinnerEditor
                        {
                            RangeMin = GetAttributeAsNumeric(subNode, "Min"),
                            RangeMax = GetAttributeAsNumeric(subNode, "Max"),
                            RangeStep = GetAttributeAsNumeric(subNode, "Step"),
                            RangeVal = long.TryParse(subNode.InnerText, out long spinVal) ? spinVal : 0
                        };
                        break;
                    case "FILE":
                        newControl = new FileEditor
                        {
                            Text = subNode.InnerText,
                            FileTypes = GetAttribute(subNode, "Types")
                        };
                        break;
                    case "PATH":
                        newControl = new PathEditor { Text = subNode.InnerText };
                        break;
                    case "TEXT":
                        newControl = new TextEditor { Text = subNode.InnerText };
                        break;
                    case "LIST":
                        // Delimiter is passed on as raw attribute text, empty when the attribute
                        // is absent.
                        newControl = new ListEditor
                        {
                            Text = subNode.InnerText,
                            listDelimiter = GetAttribute(subNode, "Delimiter")
                        };
                        break;
                    case "STRING":
                        newControl = new StringEditor { Text = subNode.InnerText };
                        break;
                    default:
                        newControl = new StringEditor { Text = subNode.InnerText };
                        break;
                }
                #endregion Configure Control Values

                if (newControl != null)
                {
                    #region Assign Common Control Values
                    newControl.HorizontalAlignment = HorizontalAlignment.Stretch;
                    string ctrlTip = GetAttribute(subNode, "Description");
                    if (!string.IsNullOrWhiteSpace(ctrlTip))
                    {
                        newControl.ToolTip = ctrlTip;
                    }
                    newControl.Margin = new Thickness(0, 2, 0, 2);
                    // Tag links the editor to its record; Save casts it back from the control.
                    newControl.Tag = configNode;

                    uiXML.Add(newControl);
                    #endregion Assign Common Control Values

                    // The editor sits in column 1 beside its label in column 0 on the same row,
                    // and column 2 stays empty.
                    Grid.SetColumn(newControl, 1);
                    Grid.SetRow(newControl, rowID);

                    // Label and editor are added together, only after the editor is fully set up.
                    groupGrid.Children.Add(newLabel);
                    groupGrid.Children.Add(newControl);
                }
            }
        }
        /// <summary>
        /// Returns the attribute's text, or an empty string when it is absent, so callers test with
        /// IsNullOrWhiteSpace rather than null. Expects an element, since other node kinds have no
        /// Attributes collection.
        /// </summary>
        public string GetAttribute(XmlNode xmlNode, string attrName)
        {
            string stringVal = "";
            XmlNode attr = xmlNode.Attributes.GetNamedItem(attrName);
            if (attr != null)
            {
                stringVal = attr.InnerText;
            }
            return stringVal;
        }

        /// <summary>
        /// Missing, blank or unparsable values give 0. "12" gives 12, while "1.5", "abc" or a value
        /// beyond the long range throws inside and gives 0.
        /// </summary>
        public long GetAttributeAsNumeric(XmlNode xmlNode, string attrName)
        {
            string stringVal = GetAttribute(xmlNode, attrName);
            long numVal = 0;
            try
            {
                if (!string.IsNullOrWhiteSpace(stringVal))
                {
                    numVal = Convert.ToInt64(stringVal);
                }
            }
            catch (Exception) { }

            return numVal;
        }
        #endregion Private Methods

        #region Button Events

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Writes each changed editor's newVal into its node, makes it the new default, then saves
        /// the whole document. A failure on one editor is reported without stopping the others, and
        /// the save in finally runs even if the loop throws.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                isConfigChanged = true;
                foreach (Control uiControl in uiXML)
                {
                    try
                    {
                        // A Tag that is not an xmlConfigNodes throws here and is reported by the
                        // message box below.
                        xmlConfigNodes config = (xmlConfigNodes)uiControl.Tag;
                        if (config.isChanged)
                        {
                            // Only changed values are written, to the editor's own node. If it has
                            // none, nothing is written, but the editor is still reset.
                            XmlNode xmlNode = config.xmlNode;
                            if (xmlNode != null)
                            {
                                xmlNode.InnerText = config.newVal;
                                config.defaultVal = config.newVal;
                                config.isChanged = false;
                            }
                            ((BaseEditor)uiControl).ResetToDefault();
                        }
                    }
                    catch (Exception xEX)
                    {
                        MessageBox.Show(string.Format("XML Update error : {0}", xEX.Message),
                            "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                    }
                }
            }
            finally
            {
                try
                {
                    // Rewrites the whole file on every click, even when no editor reported a
                    // change.
                    configXml.Save(xmlConfigFile);
                }
                catch (Exception xEX)
                {
                    MessageBox.Show(string.Format("XML Save error : {0}", xEX.Message),
                        "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
                }
            }
        }

        /// <summary>
        /// Calls ResetToDefault on every editor. The first failure stops the loop and is reported,
        /// leaving later editors untouched.
        /// </summary>
        private void btnDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (Control uiControl in uiXML)
                {
                    ((BaseEditor)uiControl).ResetToDefault();
                }
            }
            catch (Exception xEx)
            {
                MessageBox.Show(string.Format("Reset to default failed : {0}", xEx.Message),
                    "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        #endregion Button Events

        #region System Menu Setup
        /// <summary>
        /// Command id of the added About item, which WndProc compares with wParam.
        /// </summary>
        private const int SYSMENU_ABOUT_ID = 0x1;

        /// <summary>
        /// The window handle exists only once the window is loaded, so the hook and the menu items
        /// are added here rather than in the constructor.
        /// </summary>
        private void configWindow_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr windowHandle = new WindowInteropHelper(this).Handle;

            HwndSource source = HwndSource.FromHwnd(windowHandle);
            source.AddHook(WndProc);

            IntPtr sysMenu = GetSystemMenu(windowHandle, false);

            // Adds a separator, then the About item, at the bottom of the window's system menu.
            AppendMenu(sysMenu, MF_SEPARATOR, 0, string.Empty);
            AppendMenu(sysMenu, MF_STRING, SYSMENU_ABOUT_ID, "&About");
        }

        /// <summary>
        /// Shows the About box for its menu item. handled is never set and IntPtr.Zero is returned,
        /// so every message, this one included, still goes on to default processing.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND && wParam.ToInt32() == SYSMENU_ABOUT_ID)
            {
                MessageBox.Show("XML Configuration File Editor.\n© 2013 Dormera Software", "About",
                    MessageBoxButton.OK, MessageBoxImage.Information);
            }

            return IntPtr.Zero;
        }

        #endregion System Menu Setup

        /// <summary>
        /// Enables Default and Save, which a failed load disables.
        /// </summary>
        public void DataChanged()
        {
            btnDefault.IsEnabled = true;
            btnSave.IsEnabled = true;
        }
    }
}
