/*
 * A WPF control for choosing an output profile channel and writing it into a named property of a
 * product object by reflection. The constructor reads the property's current channel, lists the
 * profiles that have channels and preselects the current channel's profile or the first profile.
 * The profile-selection handler refills the channel list. Confirm writes the chosen channel, or
 * null for a nullable property, back into the property.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.DiLand.Library;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.WindowsApp.Controls
{
    public partial class OutputProfileChannelControl : UserControl, IConfirmable
    {
        private readonly OutputProfileChannel channel;
        private readonly bool isNullable;
        private readonly List<OutputProfile> outputProfiles;
        private readonly object product;
        private readonly string propertyName;
        private readonly CommandRegistry registry;

        public OutputProfileChannelControl()
        {
            InitializeComponent();

            registry = new CommandRegistry(this);
            // Binds the "SelectNone" command name to SelectNone, which clears both selectors.
            registry.Register("SelectNone", SelectNone);
        }


        public OutputProfileChannelControl(List<OutputProfile> outputProfiles, object product, string propertyName, bool isNullable)
            : this()
        {
            // The product must implement ISessionProvider, or this cast throws
            // InvalidCastException.
            var session = ((ISessionProvider)product).Session;

            this.product = product;
            this.propertyName = propertyName;
            this.isNullable = isNullable;
            // Reads the property's current value. The named property must exist and hold an
            // OutputProfileChannel or null, or this line throws.
            this.channel = (OutputProfileChannel)product.GetType().GetProperty(propertyName).GetValue(product, null);
            // Profiles without channels are dropped into a new list, so a profile with nothing to
            // pick is never offered.
            this.outputProfiles = outputProfiles.Where(x => x.Channels.Count > 0).ToList();

            this.OutputProfileSelector.ItemsSource = this.outputProfiles;

            if (this.channel != null)
            {
                // If the current channel's profile was filtered out or not passed in, it is added
                // to the caller's list and the list is filtered again, so the existing choice can
                // still be shown.
                if (!this.outputProfiles.Contains(channel.OutputProfile))
                {
                    outputProfiles.Add(channel.OutputProfile);
                    this.outputProfiles = outputProfiles.Where(x => x.Channels.Count > 0).ToList();
                    this.OutputProfileSelector.ItemsSource = this.outputProfiles;
                }

                this.OutputProfileSelector.SelectedItem = channel.OutputProfile;
                this.OutputProfileSelector.ScrollIntoView(this.OutputProfileSelector.SelectedItem);
            }
            else if (outputProfiles.Count > 0)
            {
                // Without a current channel, the first profile is preselected.
                this.OutputProfileSelector.SelectedIndex = 0;
            }

            // The count comes from the caller's list. When it holds exactly one profile, the
            // profile selector is hidden.
            if (outputProfiles.Count == 1)
            {
                this.OutputProfileSelector.Visibility = Visibility.Collapsed;
            }

            // The clear button only appears when the property may be set to null.
            if (isNullable)
            {
                this.SelectNoneButton.Visibility = Visibility.Visible;
            }
            else
            {
                this.SelectNoneButton.Visibility = Visibility.Collapsed;
            }
        }

        #region IConfirmable Members

        /// <summary>
        /// If a channel is selected, it is stored. Otherwise null is stored only when the property
        /// is nullable. In any other case this returns false and leaves the property unchanged.
        /// </summary>
        public bool Confirm()
        {
            if (OutputProfileChannelSelector.SelectedItem != null)
            {
                var item = OutputProfileChannelSelector.SelectedItem as OutputProfileChannel;

                product.GetType().GetProperty(propertyName).SetValue(product, item, null);
                
                return true;
            }

            if (isNullable)
            {
                product.GetType().GetProperty(propertyName).SetValue(product, null, null);

                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Null when no channel is selected, including after SelectNone.
        /// </summary>
        public OutputProfileChannel SelectedOutputProfileChannel
        {
            get
            {
                return OutputProfileChannelSelector.SelectedItem as OutputProfileChannel;
            }
        }

        /// <summary>
        /// With both selections cleared, a later Confirm stores null when the property is nullable.
        /// </summary>
        private void SelectNone()
        {
            OutputProfileChannelSelector.SelectedItem = null;
            OutputProfileSelector.SelectedItem = null;
        }

        /// <summary>
        /// When the profile selection is cleared, the channel list keeps its previous items.
        /// </summary>
        private void WhenOutputProfileSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var profile = OutputProfileSelector.SelectedItem as OutputProfile;

            if (profile != null)
            {
                // Channels are sorted by name. For example, channels "B" and "A" are listed as
                // "A", "B".
                var channels = profile.Channels.OrderBy(x => x.Name).ToList();

                // When the IsAlviVik setting is on, only channels with SupportedByAlviVik are
                // offered.
                if (DiLandApp.Core.SystemSettings.IsAlviVik)
                {
                    channels = channels.Where(x => x.SupportedByAlviVik).ToList();
                }

                OutputProfileChannelSelector.ItemsSource = channels;

                OutputProfileChannel channelToSelect = null;

                // The channel read in the constructor is reselected if this profile's list
                // contains it. Otherwise the first listed channel is selected, so with "A", "B"
                // above "A" is picked.
                if (channels.Contains(channel))
                {
                    channelToSelect = channel;
                }
                else if (channels.Count > 0)
                {
                    channelToSelect = channels.First();
                }

                if (channelToSelect != null)
                {
                    OutputProfileChannelSelector.SelectedItem = channelToSelect;
                    OutputProfileChannelSelector.ScrollIntoView(OutputProfileChannelSelector.SelectedItem);
                }
            }
        }
    }
}
