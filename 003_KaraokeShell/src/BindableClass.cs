/*
 * Provides WPF binding support and theme-menu commands for MahApps.Metro. BindableClass keeps
 * property values in a dictionary keyed by the calling property's name and raises PropertyChanged
 * on every Set, so a subclass property needs only Get<T>() and Set(value) in its accessors.
 * AccentColorMenuData and AppThemeMenuData are menu items whose cached SimpleCommand switches the
 * application's accent or base theme and keeps the other half of the current style.
 */
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using MahApps.Metro;
using System.Windows;

namespace KaraokeShell
{
    public class BindableClass : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Backing store for all Get/Set properties; a key exists only after the first Set, so an
        /// unset property reads as default(T), for example 0 for a double.
        /// </summary>
        private Dictionary<string, object> dictionary = new Dictionary<string, object>();

        protected T Get<T>([CallerMemberName] string memberName = "")
        {
            object value = null;
            if (dictionary.TryGetValue(memberName, out value))
                return (T)value;
            return default(T);
        }

        protected void Set<T>(T value, [CallerMemberName] string memberName = "")
        {
            dictionary[memberName] = value;
            OnPropertyChanged(memberName);
        }
        public void OnPropertyChanged([CallerMemberName] string memberName = "")
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(memberName));
        }
    }

    public class AccentColorMenuData
    {
        public string Name { get; set; }
        public Brush BorderColorBrush { get; set; }
        public Brush ColorBrush { get; set; }

        private ICommand changeAccentCommand;
        public ICommand ChangeAccentCommand
        {
            get
            {
                // Created on first access and then cached, so every binding of this item shares
                // one command instance.
                return this.changeAccentCommand
                    ?? (this.changeAccentCommand = new SimpleCommand
                    {
                        CanExecuteDelegate = x => true,
                        ExecuteDelegate = x => this.DoChangeTheme(x)
                    });
            }
        }

        protected virtual void DoChangeTheme(object sender)
        {
            // DetectAppStyle yields the current (theme, accent) pair; only the accent is replaced,
            // with the one named by Name.
            var theme = ThemeManager.DetectAppStyle(Application.Current);
            var accent = ThemeManager.GetAccent(this.Name);
            ThemeManager.ChangeAppStyle(Application.Current,
                                        accent,
                                        theme.Item1);
        }
    }

    public class AppThemeMenuData : AccentColorMenuData
    {
        protected override void DoChangeTheme(object sender)
        {
            var theme = ThemeManager.DetectAppStyle(Application.Current);
            var appTheme = ThemeManager.GetAppTheme(this.Name);
            // Keeps the current accent (Item2) and swaps in the base theme named by Name.
            ThemeManager.ChangeAppStyle(Application.Current,
                                        theme.Item2,
                                        appTheme);
        }
    }

    public class SimpleCommand : ICommand
    {
        public Predicate<object> CanExecuteDelegate { get; set; }
        public Action<object> ExecuteDelegate { get; set; }

        public bool CanExecute(object parameter)
        {
            if (CanExecuteDelegate != null)
                return CanExecuteDelegate(parameter);

            return true; // if there is no can execute default to true
        }

        public event EventHandler CanExecuteChanged
        {
            // Forwarding to CommandManager.RequerySuggested lets WPF re-query CanExecute on its
            // own, since this command never raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            if (ExecuteDelegate != null)
                ExecuteDelegate(parameter);
        }
    }

}
