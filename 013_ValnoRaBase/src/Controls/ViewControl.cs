/*
 * A WPF content control that acts as its own data context, raises property-change notifications
 * and gives subclasses lifecycle hooks. The constructor sets the language from the current
 * culture, binds the control to itself, subscribes to Loaded and Unloaded, then builds a command
 * registry and lets subclasses fill it. On load the template is applied, OnLoaded runs, and
 * OnAfterLoaded is queued to run later on the dispatcher.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

using ValnoRa.Base.Commanding;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base.Controls
{
    public class ViewControl : ContentControl, INotifyPropertyChanged
    {
        private readonly CommandRegistry commandRegistry;

        #region INotifyPropertyChanged Event

        /// <summary>
        /// Backing delegate for PropertyChanged, changed only through compare-exchange so that
        /// concurrent subscribers need no lock.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;

        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler prev;

                // Retries when another thread replaced the delegate between the read and the swap,
                // so no concurrent add is lost; the remove loop below works the same way.
                do
                {
                    prev = handler;
                    PropertyChangedEventHandler combined = (PropertyChangedEventHandler)Delegate.Combine(prev, value);
                    handler = Interlocked.CompareExchange(ref propertyChanged, combined, prev);
                }
                while (handler != prev);
            }

            remove
            {
                PropertyChangedEventHandler handler = propertyChanged;
                PropertyChangedEventHandler prev;

                do
                {
                    prev = handler;
                    PropertyChangedEventHandler removed = (PropertyChangedEventHandler)Delegate.Remove(prev, value);
                    handler = Interlocked.CompareExchange(ref propertyChanged, removed, prev);
                }
                while (handler != prev);
            }
        }

        #endregion

        #region Constructors

        public ViewControl()
        {
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.IetfLanguageTag);
            DataContext = this;
            Loaded += WhenLoaded;
            Unloaded += WhenUnloaded;

            // RegisterCommands is called from the base constructor, so an override runs before the
            // derived class's constructor body and cannot rely on fields set there.
            commandRegistry = new CommandRegistry(this);
            RegisterCommands(commandRegistry);
        }

        static ViewControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ViewControl),
                new FrameworkPropertyMetadata(typeof(ViewControl)));
        }

        #endregion

        #region Protected



        protected Visibility GetVisibility(bool value)
        {
            return value ? Visibility.Visible : Visibility.Collapsed;
        }

        protected virtual void OnAfterLoaded()
        {
        }

        protected virtual void OnLoaded()
        {
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            DelegateUtils.InvokeAsync(propertyChanged, this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnUnloaded()
        {
        }

        protected virtual void RegisterCommands(CommandRegistry r)
        {
        }

        #endregion

        #region Private

        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            // Builds the visual tree from the template first, so OnLoaded can reach the template's
            // parts.
            ApplyTemplate();
            // Only a NullReferenceException from OnLoaded is logged and swallowed; any other
            // exception propagates out of the Loaded handler.
            try
            {
                this.OnLoaded();
            }
            catch (NullReferenceException ex)
            {
                LogManager.GetLogger("WhenLoaded").Error(ex);
            }

            // Background priority puts OnAfterLoaded behind the higher-priority dispatcher work,
            // such as layout and rendering, that is already queued.
            Dispatcher.BeginInvoke(new Action(() => { OnAfterLoaded(); }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            OnUnloaded();
        }

        #endregion
    }
}
