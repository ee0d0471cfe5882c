/*
 * Property bag keyed by property name, which derived classes use through Get and Set with
 * CallerMemberName to supply the key. Set stores a value and raises PropertyChanged only when the
 * value differs, and every notification also sets isModified. Validation goes through the
 * overridable VerifyPropertyError, which is exposed both via IDataErrorInfo and via IsValid over
 * all stored keys. CopyTo copies the stored values into another instance through its Set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace XmlConfigEdit
{
    /// <summary>
    /// Provide a non-ui SL INotifyPropertyChanged implementation.
    /// </summary>
    public class BindableClass : INotifyPropertyChanged, IDataErrorInfo
    {
        public bool isModified = false;
        protected Dictionary<string, object> _properties = new Dictionary<string, object>();
        public string errorMessage = string.Empty;

        /// <summary>
        /// Retrieve a property, identified by its name passed explicitly or through the CallerMember attribute
        /// </summary>
        protected T Get<T>([CallerMemberName] string name = null)
        {
            // A missing key and a stored null both give default(T). A stored value of an unrelated
            // type makes the cast throw.
            object value = null;

            if (_properties.TryGetValue(name, out value))
            {
                if (value != null)
                {
                    return (T)value;
                }

                return default(T);
            }

            return default(T);
        }

        /// <summary>
        /// Set a property it's value, identified by its name passed explicitly or through the CallerMember attribute
        /// </summary>
        public void Set<T>(T value, [CallerMemberName] string name = null)
        {
            // Compared with object.Equals against Get, so on a new instance Set(0, "Count")
            // matches default(int), stores nothing and raises no event.
            if (object.Equals(value, Get<T>(name)))
            {
                return;
            }

            _properties[name] = value;
            OnPropertyChanged(name);
        }


        /// <summary>
        /// In accordance with the INotifyPropertyChanged interface.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// In accordance with the INotifyPropertyChanged interface.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Set on every notification, including those raised in a destination by CopyTo, and
            // never cleared in this class.
            isModified = true;
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only keys that have been set are checked. Their messages are joined with CRLF in
        /// errorMessage, and any non-blank message makes the result false.
        /// </summary>
        public bool IsValid()
        {
            errorMessage = string.Empty;
            string errorMsgLocal = string.Empty;
            foreach (string pName in _properties.Keys)
            {
                errorMsgLocal = VerifyPropertyError(pName);
                if (!string.IsNullOrWhiteSpace(errorMsgLocal))
                {
                    errorMessage += errorMsgLocal + "\r\n";
                }
            }
            return string.IsNullOrWhiteSpace(errorMessage);
        }

        /// <summary>
        /// Override point; an empty or whitespace result means the property is valid.
        /// </summary>
        public virtual string VerifyPropertyError(string propertyName)
        {
            return string.Empty;
        }

        public string Error
        {
            get { return errorMessage; }
        }
        public string this[string columnName]
        {
            get
            {
                // Clearing errorMessage here means Error stays empty after a per-column check
                // until IsValid runs again.
                errorMessage = string.Empty;
                return VerifyPropertyError(columnName);
            }
        }

        /// <summary>
        /// Goes through destination.Set, so only values that differ are written, raise its
        /// PropertyChanged and mark it modified. Keys that exist only in the destination are left
        /// unchanged.
        /// </summary>
        public void CopyTo(BindableClass destination)
        {
            try
            {
                foreach (string p in _properties.Keys)
                {
                    destination.Set<object>(_properties[p], p);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
