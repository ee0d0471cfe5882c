/*
 * Base control for editing one XML configuration value: it holds the node's metadata, default
 * value and the latest edited value, and links to the main window. Subclasses report edits through
 * DataChanged, which stores the value, marks the editor changed, tints the control light green and
 * notifies the main window. ResetToDefault undoes that and passes the default to an overload that
 * subclasses override. The inCode flag spans these updates so that events raised while code
 * changes the control are not treated as user edits. editorControl must be assigned before either
 * method runs, because both access its Background.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Xml;
using System.Runtime.CompilerServices;
using System.Windows;

namespace XmlConfigEdit
{
    public class BaseEditor : UserControl, INotifyPropertyChanged
    {
        public XmlNode xmlNode;
        public string nodeName = string.Empty;
        public string paramDesc = string.Empty;
        public string path = string.Empty;
        public string defaultVal = string.Empty;
        public string newVal = string.Empty;
        public string paramType = string.Empty;
        public bool isChanged = false;
        public bool isCDATA = false;
        protected Brush origBackGround;
        protected string _controlLabel = string.Empty;
        /// <summary>
        /// True only while this class is itself updating state or the control; DataChanged checks
        /// it to ignore the change events that such updates raise.
        /// </summary>
        protected bool inCode = false;
        public MainWindow mainWindow = null;
        #region model related functions
        /// <summary>
        /// Assert PropertyChanged events from WPF via INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public string controlLabel
        {
            get { return _controlLabel; }
            set
            {
                _controlLabel = value;
                OnPropertyChanged("controlLabel");
            }
        }

        protected System.Windows.Controls.Control _editorControl;
        /// <summary>
        /// The setter records the control's current background so that ResetToDefault can restore
        /// it after DataChanged has tinted it.
        /// </summary>
        public System.Windows.Controls.Control editorControl
        {
            get { return _editorControl; }
            set
            {
                _editorControl = value;
                origBackGround = _editorControl.Background;
            }
        }

        #endregion

        public BaseEditor()
        {
        }

        /// <summary>
        /// Inside a code-driven update the event is marked handled and ignored. Without a
        /// mainWindow, the edit is neither stored nor marked.
        /// </summary>
        public virtual void DataChanged(RoutedEventArgs e, string newValue)
        {
            if (inCode)
            {
                e.Handled = true;
                return;
            }
            if (mainWindow != null)
            {
                // The flag stays set while the main window is notified, so any events it causes in
                // this editor are ignored.
                inCode = true;
                newVal = newValue;
                isChanged = true;
                editorControl.Background = System.Windows.Media.Brushes.LightGreen;
                mainWindow.DataChanged();
                inCode = false;
            }
        }

        public virtual void ResetToDefault()
        {
            try
            {
                // The finally block clears the flag even if the subclass overload throws, so later
                // user edits are still recorded.
                inCode = true;
                editorControl.Background = origBackGround;
                isChanged = false;
                newVal = defaultVal;
                ResetToDefault(defaultVal);
            }
            finally
            {
                inCode = false;
            }
        }

        /// <summary>
        /// Subclass hook for writing the value back into their control; the base version does
        /// nothing.
        /// </summary>
        public virtual void ResetToDefault(string value)
        {
            return;
        }

        /// <summary>
        /// Returns obj unchanged if it is already a T, otherwise uses the TypeDescriptor converter
        /// for T from obj's runtime type. Null, an unsupported source type or a failed conversion
        /// gives defaultValue: Converter&lt;int&gt;("42", 0) is 42, Converter&lt;int&gt;("abc", 0)
        /// is 0.
        /// </summary>
        public T Converter<T>(object obj, T defaultValue)
        {
            try
            {
                if (obj != null)
                {
                    if (obj is T) { return (T)obj; }
                    var converter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(T));
                    if (converter.CanConvertFrom(obj.GetType()))
                    {
                        return (T)converter.ConvertFrom(obj);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.InnerException);
            }
            return defaultValue;
        }

    }
}
