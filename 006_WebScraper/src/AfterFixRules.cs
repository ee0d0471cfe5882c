/*
 * Holds one text rule as an object whose changes can be observed: text to find, an operation name,
 * replacement text, case and regex flags, a repeat count and an order number. Every property
 * setter goes through SetField, which stores the value and raises PropertyChanged only when the
 * new value differs from the old one.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.ComponentModel;

namespace WebScraper
{
    public class AfterFixRules : INotifyPropertyChanged
    {
        private string findText = "";
        private string operationName = "";
        private string withText = "";
        private int ruleOrder;
        private bool isCaseSensitive;
        private bool isRegex;
        private int repeatCount;

        public AfterFixRules()
        {

        }

        /// <summary>
        /// Writes the backing fields directly, so no PropertyChanged events fire during
        /// construction, and ruleOrder keeps its default of 0.
        /// </summary>
        public AfterFixRules(string find,bool casesensitive,string op,string with,bool regex,int repeat)
        {
            findText = find;
            isCaseSensitive = casesensitive;
            operationName = op;
            withText = with;
            isRegex = regex;
            repeatCount = repeat;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns whether the value changed. For example, setting Repeat from 3 to 3 returns false
        /// and raises nothing.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, string propertyName)
        {
            // The default comparer checks strings ordinally, so changing "abc" to "ABC" still
            // counts as a change.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Each setter passes its property name as a literal string, so renaming a property also
        /// means updating that string.
        /// </summary>
        public int RuleOrder
        {
            get { return ruleOrder; }
            set
            {
                SetField(ref ruleOrder, value, "RuleOrder");
            }
        }
        public string FindText
        {
            get { return findText; }
            set
            {
                SetField(ref findText, value, "FindText");
            }
        }
        public bool CaseSensitive
        {
            get { return isCaseSensitive; }
            set
            {
                SetField(ref isCaseSensitive, value, "CaseSensitive");
            }
        }
        public string OperationName
        {
            get { return operationName; }
            set
            {
                SetField(ref operationName, value, "OperationName");
            }
        }
        public string WithText
        {
            get { return withText; }
            set
            {
                SetField(ref withText, value, "WithText");
            }
        }
        public bool Regex
        {
            get { return isRegex; }
            set
            {
                SetField(ref isRegex, value, "Regex");
            }
        }

        public int Repeat
        {
            get { return repeatCount; }
            set
            {
                SetField(ref repeatCount, value, "Repeat");
            }
        }

    }
}
