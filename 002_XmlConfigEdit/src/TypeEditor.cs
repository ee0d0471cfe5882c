/*
 * Edits a config field's type and description. Init binds the panel to a BaseEditor and selects
 * its stored type. Selecting a type builds a matching parameter panel in spTypeParams. Save writes
 * the Type and Description attributes to the editor's XML node, then validates and saves that
 * panel. Init must run first, since both the selection handler and Save use controlEditor.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace XmlConfigEdit
{
    /// <summary>
    /// Interaction logic for TypeEditor.xaml
    /// </summary>
    public partial class TypeEditor : UserControl
    {
        /// <summary>
        /// The field being edited, set by Init and handed to each parameter panel.
        /// </summary>
        protected BaseEditor controlEditor;
        /// <summary>
        /// The parameter panel now shown, or null when the chosen type has none.
        /// </summary>
        public TypeEditorBase typeParams;
        /// <summary>
        /// Copied from the panel when Save fails, and not cleared when a later Save succeeds.
        /// </summary>
        public string errorMsg = string.Empty;

        protected string paramType = string.Empty;

        public TypeEditor()
        {
            InitializeComponent();
        }

        public void Init(BaseEditor editor)
        {
            controlEditor = editor;
            txtName.Text = controlEditor.nodeName;
            // The selection and the previous field's panel are cleared first, so selecting the type
            // (stored in upper case) always raises SelectionChanged and builds the type panel for
            // this editor, even when the type is the same as before.
            cbTypes.SelectedIndex = -1;
            spTypeParams.Children.Clear();
            typeParams = null;
            // If no item matches the stored type, the selection stays empty and no panel is built.
            cbTypes.SelectedItem = cbTypes.Items.Cast<ComboBoxItem>().FirstOrDefault(i => string.Equals((string)i.Content, controlEditor.paramType, StringComparison.OrdinalIgnoreCase));
            txtDescription.Text = controlEditor.paramDesc;
        }

        /// <summary>
        /// Returns false only when a panel fails validation. With no type chosen it writes nothing
        /// and returns true.
        /// </summary>
        public bool Save()
        {
            paramType = cbTypes.Text;
            if (!string.IsNullOrWhiteSpace(paramType))
            {
                // Both attributes are written before validation, so they stay written even when
                // Save returns false.
                Utils.SetAttribute(controlEditor.xmlNode, "Type", cbTypes.Text);
                Utils.SetAttribute(controlEditor.xmlNode, "Description", txtDescription.Text);
                if (typeParams != null)
                {
                    if (typeParams.IsValid())
                        typeParams.Save();
                    else
                    {
                        errorMsg = typeParams.errorMsg;
                        return false;
                    }
                }
            }
            return true;
        }

        private void cbTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Init clears the selection to -1, which lands here and builds nothing.
            if (cbTypes.SelectedIndex < 0)
                return;

            string paramContent = (string)((ComboBoxItem)cbTypes.SelectedItem).Content;

            // clear components
            spTypeParams.Children.Clear();
            typeParams = null;

            // create control required
            switch (paramContent.ToUpper())
            {
                case "CHOICE":
                    typeParams = new TypeEditorChoice(controlEditor);
                    break;
                case "RANGE":
                    typeParams = new TypeEditorRange(controlEditor);
                    break;
                case "SPINNER":
                    typeParams = new TypeEditorSpinner(controlEditor);
                    break;
                case "FILE":
                    typeParams = new TypeEditorFile(controlEditor);
                    break;
                case "LIST":
                    typeParams = new TypeEditorList(controlEditor);
                    break;
            }

            // add to component;
            if (typeParams != null)
                spTypeParams.Children.Add(typeParams);
        }
    }
}
