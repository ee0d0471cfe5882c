/*
 * Loads an XML file into a tree of groups and a panel of typed editors, and writes edited values
 * back to the same file. The constructor reads the file, root XPath, accent and theme from the
 * command line, or leaves loading to the Open menu. BuildConfigWindow loads configXml, and
 * LoadConfigGroups adds one tree item per element that has element children. Selecting an item
 * builds that group's editors once through LoadPanel and LoadConfigGroupParams, caches the panel
 * on the tree item and adds each editor to uiXML. Save walks uiXML, copies each changed editor's
 * value into the XmlNode it holds, and saves the whole configXml to xmlConfigFile.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Collections.Generic;

using MahApps.Metro;
using System.Reflection;
using MahApps.Metro.Controls;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Win32;



namespace XmlConfigEdit
{
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Set to true on every Save click, whether or not any editor had changed.
        /// </summary>
        public bool isConfigChanged = false;
        /// <summary>
        /// Single document shared by the whole window. Editors keep references to its nodes, Save
        /// writes into those nodes and then saves this document, and each load replaces its
        /// contents.
        /// </summary>
        XmlDocument configXml = new XmlDocument();
        private int subGroupIndent = 30;

        /// <summary>
        /// Top-level tree item from the latest load, expanded after loading so its first level of
        /// groups is visible.
        /// </summary>
        private TreeViewItem rootGroup;
        /// <summary>
        /// Every editor created so far, across all groups that have been opened. Save only looks at
        /// editors in this list, so a group that was never selected contributes nothing.
        /// </summary>
        private IList<Control> uiXML = new List<Control>();

        /// <summary>
        /// Path that Save writes to; BuildConfigWindow sets it before the file is read.
        /// </summary>
        public string xmlConfigFile = "";
               

        public MainWindow()
        {
            InitializeComponent();
            menuSave.IsEnabled = false;

            // args[0] is the program path, so the arguments used are: [1] XML file, [2] root XPath
            // (default "*", the document element), [3] accent name and [4] theme name. For example
            // "app.xml /settings" loads from the settings element with the default style.
            string[] args = Environment.GetCommandLineArgs();
            
            string exeName = Assembly.GetExecutingAssembly().Location;
            string exeExt = Path.GetExtension(exeName).ToUpper();

            // When the executing assembly is a DLL, Open is disabled and nothing is loaded here,
            // which leaves any loading to a caller of the public BuildConfigWindow.
            if(exeExt == ".DLL")
            {
                menuOpen.IsEnabled = false;
                return;
            }

            // With no file argument, the user picks a file through the Open menu instead.
            if (args.Length < 2)
            {
                menuOpen.IsEnabled = true; // non invocation through proper command line prompt.
                return;
            }
            // A file given on the command line fixes the document, so Open stays disabled.
            menuOpen.IsEnabled = false;
            string inputFile = args[1];
            string rootNode = (args.Length > 2 ? args[2] : "*");
            string accentColor = (args.Length > 3 ? args[3] : "");
            string themeName = (args.Length > 4 ? args[4] : "");

            // A missing file is only logged, and the window opens empty with Save still disabled.
            if (!File.Exists(inputFile))
            {
                LogMessage(string.Format("File not exists : {0}", inputFile));
                return;
            }

            // Theme and accent are applied only when both are given. An unknown name is logged and
            // the default style is kept.
            if (!string.IsNullOrWhiteSpace(accentColor) && !string.IsNullOrWhiteSpace(themeName))
            {
                try
                {

                    AppTheme theme = ThemeManager.GetAppTheme(themeName);
                    Accent accent = ThemeManager.GetAccent(accentColor);
                    ThemeManager.ChangeAppStyle(Application.Current, accent, theme);
                }
                catch (Exception ex)
                {
                    LogMessage(string.Format("Theme set error : {0}", ex.InnerException));

                }
            }

            // Load errors are logged inside BuildConfigWindow, so its return value is not checked
            // here.
            BuildConfigWindow(inputFile, rootNode);
            if (uiXML.Count > 0)
            {
                this.Title = this.Title + "-" + args[1];
            }

        }

        /// <summary>
        /// Returns true when the file was parsed and its tree built, and false after logging any
        /// exception. An empty or blank rootNode means "*", which selects the document element; an
        /// XPath such as /config/app starts the tree at that element instead. The tree and editor
        /// list are emptied before the read, so a failed read leaves the window empty. Save is
        /// enabled only after a successful load.
        /// </summary>
        public bool BuildConfigWindow(string xmlFile, string rootNode)
        {
            bool retVal = true;
            try
            {
                this.Title = xmlFile;
                // Editors from a previously loaded file are dropped with its tree.
                this.tvGroups.Items.Clear();
                uiXML.Clear();
                if (string.IsNullOrWhiteSpace(rootNode))
                {
                    rootNode = "*";
                }
                xmlConfigFile = xmlFile;
                configXml.Load(xmlFile);
                LoadConfigGroups(rootNode, configXml.SelectSingleNode(rootNode), null);
     
                 
                if (rootGroup != null)
                {
                    rootGroup.IsExpanded = true;
                }
                menuSave.IsEnabled = true;
            }
            catch (Exception ex)
            {
                LogMessage(String.Format("XML file [{0}] read error.\n {1}",xmlFile, ex.Message));
                retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// Adds a tree item for rootNode and recurses into each child element that has an element
        /// child. Leaf elements are not shown in the tree; they become editors in
        /// LoadPanel. The path is passed down unchanged and is not used to build anything.
        /// </summary>
        private bool LoadConfigGroups(string xPath, XmlNode rootNode, TreeViewItem parentNode)
        {
            
            TreeViewItem groupNode = new TreeViewItem();

            // The header control carries the XmlNode, and later the cached editor panel, for the
            // selection handler.
            ucTreeItem lblGroup = new ucTreeItem();
            if (rootNode != null)
            {
                // Label example: <Db Name="Main"> shows as "Db - Main", while <Db> without a Name
                // attribute shows as "Db".
                string nodeName = Utils.GetAttribute(rootNode,"Name");
                if(string.IsNullOrWhiteSpace(nodeName))
                {
                    nodeName = rootNode.Name ;
                }
                else
                {
                    nodeName = string.Format("{0} - {1}", rootNode.Name, nodeName);
                }
                lblGroup.lblNodeName.Content = nodeName;
                lblGroup.xmlNode = rootNode;
                groupNode.Header = lblGroup;
                
                // Only the first call passes no parent. That item becomes the single top-level
                // entry and is kept as rootGroup.
                if (parentNode == null)
                {
                    this.tvGroups.Items.Add(groupNode);
                    rootGroup = groupNode;
                }
                else
                {
                    parentNode.Items.Add(groupNode);
                }
            }

            string pathName = xPath;
            XmlNodeList nodes = rootNode.SelectNodes("*");
               
            foreach (XmlNode node in nodes)
            {
                // Empty elements such as <Port/> are skipped here. Recursion then goes as deep as
                // the XML nesting.
                if (node.HasChildNodes)
                {
                    // Any element child makes a group, even one between whitespace or comment
                    // nodes.
                    if (node.SelectSingleNode("*") != null)
                    {
                        LoadConfigGroups(pathName, node, groupNode);
                    }
                }
            }
            return true;
        }

        private void tvGroups_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            
            // SelectedItem can be null, for example after the tree is cleared.
            TreeViewItem selectedNode = (TreeViewItem)tvGroups.SelectedItem;
            if (selectedNode == null)
            {
                return;
            }
            ucTreeItem nodeCntrl = (ucTreeItem)selectedNode.Header;
            
              // The panel is built on first selection and kept on the tree item. Returning to a
              // group shows the same editor instances with any unsaved values, and its editors
              // join uiXML only once.
              if (nodeCntrl.nodePanel == null)
              {
                  nodeCntrl.nodePanel = LoadPanel(nodeCntrl.xmlNode);
              }
              if (nodeCntrl.nodePanel != null)
              {
                  this.svElementsPanel.Content = nodeCntrl.nodePanel;
              }

        }
        /// <summary>
        /// Builds one editor per child that has no element child. Such a child is a value rather
        /// than a subgroup. The ic counter is not read anywhere.
        /// </summary>
        public object LoadPanel(XmlNode parentNode)
        {
            int ic = 0;

            XmlNodeList configNodes;
            configNodes = parentNode.SelectNodes("*");

            StackPanel panel = new StackPanel();
            panel.HorizontalAlignment = HorizontalAlignment.Stretch;
            panel.Orientation = Orientation.Vertical;

            // Left empty, so every editor path becomes "/" plus its element name, for example
            // "/Port". Paths only appear in Save's log lines.
            string nodePath = string.Empty;


            foreach (XmlNode subNode in configNodes)
            {
                // Example: in <Db><Host>x</Host><Pool><Size>5</Size></Pool></Db>, Host gets an
                // editor here while Pool is a subgroup in the tree.
                if (subNode.SelectSingleNode("*") == null)
                {
                    if (subNode.NodeType == XmlNodeType.Element)
                    {
                        LoadConfigGroupParams(nodePath, subNode, panel);
                        ic++;
                    }
                }
            }
            // Returned as object, and btnSaveType_Click casts it back to StackPanel.
            return panel; 
        }
        

        /// <summary>
        /// The Type attribute picks the editor. A missing or unknown type falls back to STRING. A
        /// RANGE or SPINNER value that is not an integer shows as 0.
        /// </summary>
        private void LoadConfigGroupParams(string xPath, XmlNode subNode, StackPanel panel)
        {
            string pType = string.Empty;

            if (subNode != null)
            {

                // Upper-cased so that "date", "Date" and "DATE" all select the same editor.
                pType = Utils.GetAttribute(subNode, "Type").ToUpper();
           
                BaseEditor ctrl = null;         

                switch (pType)
                {
                    case "DATE":
                        DateEditor dtEditor = new DateEditor();                       
                        dtEditor.Text = subNode.InnerText;
                        ctrl = dtEditor;
                        break;
                    case "NUMERIC":
                        NumberEditor numCtrl = new NumberEditor();
                        numCtrl.Text = subNode.InnerText;
                        ctrl = numCtrl;
                        break;
                    case "CHOICE":
                        ChoiceEditor choiceCtrl = new ChoiceEditor();
                        choiceCtrl.Choices = Utils.GetAttribute(subNode,"Choices");
                        choiceCtrl.Text = subNode.InnerText;
                        ctrl = choiceCtrl;
                        break;
                    case "CHECK":
                        CheckEditor checkCtrl = new CheckEditor();
                        // Only a trimmed value of exactly "1" is checked, so "true", "yes" or "0"
                        // all start unchecked.
                        checkCtrl.isChecked = (subNode.InnerText.Trim()=="1"?true:false);
                        
                        ctrl = checkCtrl;

                        break;
                    case "RANGE":
                        RangeEditor rangeCtrl = new RangeEditor();
                        // Min and Max come from attributes on the same element, e.g. <Volume
                        // Type="Range" Min="0" Max="10">5</Volume>.
                        rangeCtrl.RangeMin = Utils.GetAttributeAsNumeric(subNode, "Min");
                        rangeCtrl.RangeMax = Utils.GetAttributeAsNumeric(subNode, "Max");
                        rangeCtrl.RangeVal = rangeCtrl.Converter<long>(subNode.InnerText, 0);
                        ctrl = rangeCtrl;
                        break;

                    case "SPINNER":
                        SpinnerEditor spinCtrl = new SpinnerEditor();
                        spinCtrl.RangeMin = Utils.GetAttributeAsNumeric(subNode, "Min");
                        spinCtrl.RangeMax = Utils.GetAttributeAsNumeric(subNode, "Max");
                        // Step is read only for SPINNER, from a Step attribute next to Min and
                        // Max.
                        spinCtrl.RangeStep = Utils.GetAttributeAsNumeric(subNode, "Step");
                        spinCtrl.RangeVal = spinCtrl.Converter<long>(subNode.InnerText, 0);
                        ctrl = spinCtrl;
                        break;

                    case "FILE":
                        FileEditor fileCtrl = new FileEditor();
                        fileCtrl.Text = subNode.InnerText;
                        fileCtrl.FileTypes = Utils.GetAttribute(subNode, "Types");
                        ctrl = fileCtrl;
                        break;

                    case "PATH":
                        PathEditor pathCtrl = new PathEditor();
                        pathCtrl.Text = subNode.InnerText;
                        ctrl = pathCtrl;
                        break;

                    case "TEXT":
                        TextEditor textCtrl = new TextEditor();
                        textCtrl.Text = subNode.InnerText;
                        ctrl = textCtrl;
                        break;

                    case "LIST":
                        ListEditor listCtrl = new ListEditor();
                        // The Delimiter attribute is handed to the editor as given, just as CHOICE
                        // gets the raw Choices attribute and FILE the raw Types attribute.
                        listCtrl.listDelimiter = Utils.GetAttribute(subNode, "Delimiter");
                        listCtrl.Text = subNode.InnerText;
                        ctrl = listCtrl;
                        break;

                    case "COLOR":
                        ColorEditor colCtrl = new ColorEditor();
                        colCtrl.Text = subNode.InnerText;
                        ctrl = colCtrl;
                        break;

                    case "FONT":
                        FontEditor fontCtrl = new FontEditor();
                        fontCtrl.Text = subNode.InnerText;
                        ctrl = fontCtrl;
                        break;
                    
                    case "STRING":
                    default:
                        // Records the resolved type, so an element with Type="Bool" is stored as
                        // STRING in paramType.
                        pType = "STRING";
                        StringEditor strCtrl = new StringEditor();
                        strCtrl.Text = subNode.InnerText;
                        ctrl = strCtrl;
                        break;
                }

                if (ctrl != null)
                {
                    // Each editor binds to itself, so bindings resolve against its own properties.
                    // Its label is shown as the header of the box it is added in below.
                    ctrl.DataContext = ctrl;
                    ctrl.HorizontalAlignment = HorizontalAlignment.Stretch;
                    // Example: <Port Description="Listen port"> is labelled "Listen port" with
                    // tooltip "Port". Without a description the label is "Port" and no tooltip is
                    // set.
                    ctrl.paramDesc = Utils.GetAttribute(subNode,"Description");

                    if (!string.IsNullOrWhiteSpace(ctrl.paramDesc))
                    {
                        ctrl.controlLabel = ctrl.paramDesc;
                        ctrl.ToolTip = subNode.Name;
                    }
                    else
                    {
                        ctrl.controlLabel = subNode.Name;
                    }

                    ctrl.Margin = new Thickness(0, 2, 0, 2);
                    ctrl.nodeName = subNode.Name;
                    ctrl.xmlNode = subNode;
                    // Both values start as the file's text, and the flag is cleared after the Text
                    // assignments above, so Save skips an editor the user never touches.
                    ctrl.defaultVal = subNode.InnerText;
                    ctrl.newVal = ctrl.defaultVal;
                    ctrl.isChanged = false;
                    ctrl.path = string.Format("{0}/{1}", xPath, subNode.Name);
                    ctrl.isCDATA = (subNode.NodeType == XmlNodeType.CDATA);                        
                    ctrl.paramType = pType;
                    ctrl.mainWindow = this;
                    ctrl.Margin = new Thickness(10);
                    // Registering here is what makes the editor visible to Save.
                    uiXML.Add(ctrl);
                    panel.Children.Add(new GroupBox { Header = ctrl.controlLabel, Content = ctrl });

                 }
            }
        }

        public void DataChanged()
        {


        }


        /// <summary>
        /// F2 opens the type flyout for the editor that holds keyboard focus, but only while the
        /// window is maximized or a debugger is attached. F2 is marked handled even when no flyout
        /// opens. Escape closes an open flyout, and all other keys pass on.
        /// </summary>
        private async void MetroWindow_PreviewKeyUp(object sender, KeyEventArgs e)

        {
            if (e.Key == Key.F2 && !fieldTypeEditFlyout.IsOpen)
            {
                if (this.WindowState == WindowState.Maximized || Debugger.IsAttached)
                {

                    var element = FocusManager.GetFocusedElement(this);
                    if (element != null)
                    {
                        // Focus usually sits on an inner control such as a text box, so its
                        // ancestors are searched for the enclosing editor.
                        BaseEditor ctrl = Utils.FindParent<BaseEditor>(element as DependencyObject);

                        if (ctrl != null)
                        {
                            this.fieldTypeEditFlyout.Header = ctrl.controlLabel;
                             this.typeEditor.Init(ctrl);

                            this.fieldTypeEditFlyout.IsOpen = true;
                        }
                    }
                }
                e.Handled = true;
            }
            else if (e.Key == Key.Escape && this.fieldTypeEditFlyout.IsOpen == true)
            {
                this.fieldTypeEditFlyout.IsOpen = false;
                e.Handled = true;
            } 
            else
            {
                e.Handled = false;
            }
        }

        private async void btnSaveType_Click(object sender, RoutedEventArgs e)
        {
            // typeEditor.Save decides success. On failure its errorMsg, if any, is shown and the
            // flyout stays open.
            if (this.typeEditor.Save())
            {
                   // After the type changes, the cached panel is rebuilt and the selection handler
                   // is called again so the new editor is shown. The replaced editors leave uiXML,
                   // so save does not write their edits.
                   ucTreeItem nodeCntrl = (ucTreeItem)((TreeViewItem)tvGroups.SelectedItem).Header;
                   foreach (GroupBox box in ((StackPanel)nodeCntrl.nodePanel).Children)
                       uiXML.Remove((Control)box.Content);
                   nodeCntrl.nodePanel = LoadPanel(nodeCntrl.xmlNode);
                   // The handler works with null arguments because it reads only
                   // tvGroups.SelectedItem.
                   tvGroups_SelectedItemChanged(sender, null);
                   this.fieldTypeEditFlyout.IsOpen = false;
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(this.typeEditor.errorMsg))
                {
                    await this.ShowMessageAsync("Error", this.typeEditor.errorMsg);
                }
            }
        }

        private async void menuAbout_Click(object sender, RoutedEventArgs e)
        {
            await this.ShowMessageAsync("About", "XML Configuration Editor. \nDormera Software. (c) 2014");
           

        }

        private void menuExit_Click(object sender, RoutedEventArgs e)
        {
          this.Close();
        }

        private void menuOpen_Click(object sender, RoutedEventArgs e)
        {
            // Accepts a single file, with xml as the dialog's default extension.
            OpenFileDialog openDlg = new OpenFileDialog();
            openDlg.Multiselect = false;
            openDlg.DefaultExt = "xml";

            bool ? retVal = openDlg.ShowDialog();

            if (retVal == true)
            {
                // An empty root means the document element, as in BuildConfigWindow.
                this.BuildConfigWindow(openDlg.FileName,"");
                if (uiXML.Count > 0)
                {
                    this.Title = openDlg.FileName ;
                }
            }


        }

        /// <summary>
        /// Writes every changed editor in uiXML into its XmlNode, then saves the entire document to
        /// xmlConfigFile, including edits in groups that are not currently shown. If writing an
        /// editor's value throws, the error is logged, that editor stays marked as changed, and the
        /// loop moves on to the next one. The file is still saved afterwards, and a save failure is
        /// both logged and shown in a dialog.
        /// </summary>
        private async void menuSave_Click(object sender, RoutedEventArgs e)
        {
            string errorMsg = string.Empty;
            this.isConfigChanged = true;
            foreach (BaseEditor node in uiXML)
            {
                try
                {
                    if (node.isChanged)
                    {
            
                        XmlNode targetNode = node.xmlNode;

                        if (targetNode != null)
                        {
                            LogMessage(string.Format("Applying : {0}", node.path));
                            // Assigning InnerText replaces the element's children with a single
                            // text node. The written value then becomes the new default, so the
                            // next Save skips this editor until it is edited again.
                            targetNode.InnerText = node.newVal;
                            node.defaultVal = node.newVal;
                            node.isChanged = false;
                            node.ResetToDefault();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogMessage(string.Format("XML Update error : {0}\r\n", ex.Message));
                }
            }
   
            if (!string.IsNullOrWhiteSpace(errorMsg))
            {
                await this.ShowMessageAsync("Error", errorMsg);
            }
            else
            {
                try
                {
                    configXml.Save(xmlConfigFile);
                    LogMessage(string.Format("XML file saved: {0}",xmlConfigFile));
                }
                catch (Exception ex)
                {
                    LogMessage(string.Format("XML file [{0}] save error.\n {1}", xmlConfigFile, ex.Message));
                    await this.ShowMessageAsync("Error", ex.Message);
                }
            }
            
        }

        /// <summary>
        /// Each message is appended to txtMessage as a timestamped line below the earlier ones.
        /// </summary>
        public void LogMessage(string message)
        {
            this.txtMessage.Text = this.txtMessage.Text + DateTime.Now + " : " + message + "\r\n";
        }
    }
   
}
