/*
 * Builds an end-user form at runtime from a comma-separated field specification and validates it
 * on confirmation. Each entry names an order property; entries joined by '+' share one row, a
 * leading '_' gives that box initial focus, and a leading '?' marks the field optional. Every text
 * box is bound two-way to its order property, so Confirm checks values on the order through
 * reflection rather than on the controls. Country and title boxes are read-only and open a chooser
 * dialog. Confirm also rebuilds the full name and stores the marketing opt-in.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class FullEndUserInformationView : OrderViewBase, IConfirmable
    {
        /// <summary>
        /// Raw specification, parsed separately by OnLoaded for layout and by Confirm for
        /// validation; for example "_EndUserFirstName+EndUserLastName" gives one row of two boxes
        /// with the first focused.
        /// </summary>
        private readonly string fields;
        private CheckBox agreeToReceiveEmailMarketingCheckBox;
        private Panel panel;

        static FullEndUserInformationView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FullEndUserInformationView), new FrameworkPropertyMetadata(typeof(FullEndUserInformationView)));
        }

        public FullEndUserInformationView(string fields) : this()
        {
            this.fields = fields;
        }

        public FullEndUserInformationView() : base(null)
        {
        }

        public bool Confirm()
        {
            var missingFields = new List<string>();
            // The layout characters are passed to ReplaceChars before the comma split, and empty
            // entries from the split are dropped.
            var sanitizedFields = StringUtils.ReplaceChars(fields, ',', '+', '_', '*');
            var fieldsList = sanitizedFields.Split(',').Where(x => x.Length > 0).ToList();

            for (int i = 0; i < fieldsList.Count; i++)
            {
                var field = fieldsList[i];
                // A '?' entry is optional: every '?' is removed from it in the list and the name
                // is recorded in missingFields, so the check below skips it.
                if(field.StartsWith("?"))
                {
                    field = field.Replace("?", string.Empty);
                    missingFields.Add(field);
                    fieldsList[i] = field;
                }
            }

            var order = ViewState.Order;
            var orderType = order.GetType();
            foreach(var field in fieldsList)
            {
                if (!missingFields.Contains(field))
                {
                    // Each required field must name a string property of the order; its value is
                    // already current because the bindings update the order on every keystroke.
                    var property = orderType.GetProperty(field);
                    var value = (string) property.GetValue(order, null);

                    // The first empty required field stops the check; e.g. with the first name
                    // filled and the last name empty, dismissing the message focuses the last-name
                    // box.
                    if (StringUtils.IsNullOrEmpty(value))
                    {
                        this.ShowMessage("S_Views_FullEndUserInformations_PleaseFillAllTheMissingFields", MessageBoxButton.OK, result => FocusField(field));
                        return false;
                    }

                    // Only properties marked as e-mail fields get the format check.
                    var domainField = property.GetCustomAttributes(typeof(DomainFieldAttribute), true).FirstOrDefault() as DomainFieldAttribute;
                    if (domainField.FieldType == DomainFieldType.Email && !CommonUtils.IsValidEmail(value))
                    {
                        this.ShowMessage("S_Views_EndUserInformation_EndUserEmailIsInvalid", MessageBoxButton.OK, result => FocusField(field));
                        return false;
                    }
                }
            }

            // Ricrea il Full Name
            order.EndUserName = (order.EndUserFirstName + " " + order.EndUserLastName).Trim();

            // Opzione per ricevere mail marketing
            order.AgreeToReceiveEmailMarketing = this.agreeToReceiveEmailMarketingCheckBox.IsChecked ?? false;


            return true;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            this.panel = (Panel)GetTemplateChild("PART_Panel");
            this.agreeToReceiveEmailMarketingCheckBox = GetTemplateChild("PART_AgreeToReceiveEmailMarketingCheckBox") as CheckBox;
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();

            // Clearing first keeps repeated loads from stacking duplicate rows.
            this.panel.Children.Clear();

            var fieldsList = this.fields.Split(',');
            foreach (var field in fieldsList)
            {
                // A '+' group becomes a single-row UniformGrid, giving each of its fields an equal
                // share of the width.
                if (field.Contains("+"))
                {
                    var grid = new UniformGrid() { Rows = 1 };
                    var splittedFields = field.Split('+');
                    foreach (var splittedField in splittedFields)
                    {
                        var frameworkElement = GetField(splittedField);
                        grid.Children.Add(frameworkElement);
                    }
                    panel.Children.Add(grid);
                }
                else
                {
                    var frameworkElement = GetField(field);
                    panel.Children.Add(frameworkElement);
                }
            }

            // Opzione per ricevere mail marketing
            if (!DomainHelper.SupportsEmailMarketing())
            {
                // Hiding the box does not skip it in Confirm, which still copies its checked
                // state, with null treated as false.
                this.agreeToReceiveEmailMarketingCheckBox.Visibility = Visibility.Collapsed;
            }
        }

        private void FocusField(string field)
        {
            // Boxes are matched by the Tag set in GetField, which holds the property name without
            // prefixes.
            var textBox = panel.GetVisualChildren<TextBox>().FirstOrDefault(x => x.Tag as string == field);
            if (textBox != null)
            {
                textBox.Focus();
                Keyboard.Focus(textBox);
            }
        }

        private FrameworkElement GetField(string field)
        {
            var textBox = new TextBox();
            if (field.StartsWith("_"))
            {
                // Focus is queued at input priority so it runs after the new box has been added to
                // the panel.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                   {
                       textBox.Focus();
                       Keyboard.Focus(textBox);
                   }));
                field = field.Remove(0, 1);
            }

            // The '?' marker matters only to Confirm; it is stripped here so the binding path is
            // the bare property name.
            if (field.StartsWith("?"))
            {
                field = field.Remove(0, 1);
            }

            // UpdateSourceTrigger.PropertyChanged writes each keystroke into the order, so Confirm
            // sees the current text even if the box never loses focus.
            textBox.DataContext = ViewState.Order;
            var binding = new Binding(field)
                              {
                                  UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
                                  Mode = BindingMode.TwoWay
                              };
            textBox.SetBinding(TextBox.TextProperty, binding);
            textBox.Tag = field;

            var property = typeof(Order).GetProperty(field);
            var domainField = property.GetCustomAttributes(typeof (DomainFieldAttribute), true).FirstOrDefault() as DomainFieldAttribute;

            // The header falls back to the raw property name when the property carries no
            // DomainFieldAttribute.
            string header = field;
            if (domainField != null)
            {
                header = LocManager.GetString(domainField.Header);
                if (domainField.FieldType == DomainFieldType.Country)
                {
                    // A read-only box still raises PreviewMouseDown, so a click opens the chooser
                    // while typing is blocked.
                    textBox.IsReadOnly = true;
                    textBox.PreviewMouseDown += (sender, e) => this.ManageCountryCode(header, textBox);
                }
                else if(domainField.FieldType == DomainFieldType.EndUserTitle)
                {
                    textBox.IsReadOnly = true;
                    textBox.PreviewMouseDown += (sender, e) => this.ManageTitle(header, textBox);
                }
            }
            return new HeaderedContentControl()
                       {
                           Header = header,
                           Margin = new Thickness(3),
                           Content = textBox
                       };
        }

        /// <summary>
        /// Lists every country by native name with its two-letter region code as the value.
        /// Preselection prefers the code already in the box and otherwise uses the current system
        /// region; e.g. an empty box on a machine set to Italy preselects "IT".
        /// </summary>
        private void ManageCountryCode(string header, TextBox textBox)
        {
            // DLVW-1138: KIS non forza più le scelte di selezione delal nazione.
            if(DiLandApp.Core.SystemSettings.IsKis)
            {
                return;
            }

            var data = new List<NameValue<string, string>>();
            var regions = DomainHelper.GetAllCountries();
            foreach(var region in regions)
            {
                data.Add(new NameValue<string, string>(region.Attribute("NativeName").Value, region.Attribute("TwoLetterISORegionName").Value));
            }

            object selectedItem = null;
            foreach(var nameValue in data)
            {
                if(StringUtils.HasContent(textBox.Text))
                {
                    if(nameValue.Value.Equals(textBox.Text))
                    {
                        selectedItem = nameValue;
                        break;
                    }
                }
                else
                {
                    if(nameValue.Value.Equals(RegionInfo.CurrentRegion.TwoLetterISORegionName))
                    {
                        selectedItem = nameValue;
                        break;
                    }
                }
            }

            var content = new ChooserProcessView(data, "Name", selectedItem);

            this.OpenDialog(header, content, () =>
                                                 {
                                                     // The box receives the region code, not the
                                                     // displayed name.
                                                     textBox.Text = ((NameValue<string, string>)content.SelectedItem).Value;
                                                 });
        }

        private void ManageTitle(string header, TextBox textBox)
        {
            // Titles are localized strings, so the stored value is the display text in the current
            // language; an empty box leaves nothing preselected.
            var titles = new[] { "S_Texts_Mr", "S_Texts_Mrs", "S_Texts_Miss" }.Select(x => LocManager.GetString(x));

            object selectedItem = null;
            foreach(var nameValue in titles)
            {
                if(StringUtils.HasContent(textBox.Text))
                {
                    if(nameValue.Equals(textBox.Text))
                    {
                        selectedItem = nameValue;
                        break;
                    }
                }
            }


            var content = new ChooserProcessView(titles, null, selectedItem);

            this.OpenDialog(header, content, () =>
            {
                textBox.Text = content.SelectedItem.ToString();
            });
        }
    }
}
