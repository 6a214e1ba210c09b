/*
 * Builds the property editor's controls from a compact layout string and supplies the lists,
 * validation and converters those controls use. Separators nest in a fixed order: ';' stacks
 * groups, ':' puts a localized header over a group, ',' makes a scrolling column, '+' puts
 * properties side by side, '*' gives one of them the remaining space, and a trailing '$' marks a
 * protected property. notifyPresentationChanged_PresentationChanged chooses the string for the
 * product variant, renders it into Container and then calls ReloadActions. That order matters
 * because rendering sets hasProtectedParameters, which decides whether the unlock button is
 * created.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.WindowsApp.ProcessViews;
using ValnoRa.Base;

namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    public partial class EditObjectPropertiesProcessView : UserControl, IConfirmable
    {
        #region Helper functions

        /// <summary>
        /// Clears and rebuilds every button in ButtonsContainer. A button is added for each visible
        /// action, and an unlock button is added when needed.
        /// </summary>
        private void ReloadActions()
        {
            ButtonsContainer.Children.Clear();

            // With a null or empty action list, the unlock button is the only one that can appear.
            if (actions != null && actions.Count > 0)
            {
                foreach (EditObjectPropertiesAction action in actions)
                {
                    if (action.IsVisible)
                    {
                        string actionName = locManager.GetString(action.Name);
                        // Labels that contain '&' keep their case. Other labels are lowercased, so
                        // "Save" becomes "save".
                        if (!actionName.Contains("&"))
                        {
                            actionName = actionName.ToLowerInvariant();
                        }

                        var actionButton = new Button
                            {
                                Tag = action,
                                Content = actionName,
                                Style = FindResource("EditObjectPropertiesActionButtonStyle") as Style
                            };

                        actionButton.Click +=
                            delegate(object sender, RoutedEventArgs e)
                            {
                                // The handler is shared by every button and finds its action
                                // through Tag, so each handler does not keep its own loop
                                // variable.
                                var button = (Button) sender;
                                var action2 = (EditObjectPropertiesAction) button.Tag;
                                // The action's Value is a delegate that receives this view as its
                                // argument.
                                action2.Value(this);
                            };

                        ButtonsContainer.Children.Add(actionButton);
                    }
                }
            }

            // The unlock button appears only if the last render met a '$' property and the view is
            // still locked.
            if (hasProtectedParameters && !isUnlocked)
            {
                var actionButton = new Button
                    {
                        Content = locManager.GetString("S_Config_Settings_UnlockProtectedCommands").ToLower(),
                        Style = FindResource("EditObjectPropertiesActionButtonStyle") as Style
                    };
                actionButton.Click +=
                    delegate
                        {
                            // Runs only after the master password check succeeds. It then sets
                            // isUnlocked and rebuilds from initialFields, so '$' properties are no
                            // longer skipped.
                            ViewUtils.ExecuteProtectedAction(this, DiLandApp.Core.SystemSettings.MasterPassword,
                                () =>
                                {
                                    isUnlocked = true;
                                    Container.Content = GetControlByFields(initialFields);
                                });
                        };
                ButtonsContainer.Children.Add(actionButton);
            }
        }

        /// <summary>
        /// Recursive parser. Separators are tested in the order ';', ':', ',', '+', so
        /// "Cat:Name,Age;Other" first splits on ';' into "Cat:Name,Age" and "Other". The first part
        /// then gives a "Cat" header over a scrolling Name/Age column. A filtered property becomes
        /// an empty Grid, and null is returned only when domainFieldsController hides a single
        /// property.
        /// </summary>
        private FrameworkElement GetControlByFields(string fields)
        {
            Thickness halfMargin = (Thickness) FindResource("HalfMargin");

            // Children that come back null are skipped, so hidden properties leave no placeholder
            // in the stack.
            if (fields.Contains(";"))
            {
                var subPanel = new StackPanel();

                foreach (string subField in fields.Split(';'))
                {
                    FrameworkElement subControl = GetControlByFields(subField);

                    if (subControl != null)
                    {
                        subPanel.Children.Add(subControl);
                    }
                }

                return subPanel;
            }

            if (fields.Contains(":"))
            {
                // Input buttons
                string[] fields2 = fields.Split(new[] {':'});
                // Only the first two parts are used, so "A:B:C" renders header A over B and
                // ignores C.
                var panel = new StackPanel();
                var header = new TextBlock
                    {
                        Text = ValnoRa.Base.Lang.LocManager.GetString(fields2[0]),
                        Foreground = (Brush) FindResource("EditObjectPropertiesProcessCategoryBrush"),
                        FontSize = 24,
                        Margin = halfMargin
                    };
                // A single hidden field under a header makes GetControlByFields return null for
                // it, and then the empty panel is returned.
                FrameworkElement subControl1 = GetControlByFields(fields2[1]);
                if (subControl1 == null)
                {
                    return panel;
                }

                // The header and content are added only if at least one PropertyButton is found
                // under the content. Otherwise a group whose properties were all filtered out
                // shows as an empty panel.
                List<PropertyButton> propertyButtons = subControl1.GetVisualChildren<PropertyButton>().ToList();
                if (propertyButtons.Count() > 0)
                {
                    panel.Children.Add(header); // Add the header, only if there is a button
                    panel.Children.Add(subControl1);
                }

                return panel;
            }

            // Comma lists are stacked vertically and wrapped in a ScrollViewer that shows scroll
            // bars only when they are needed.
            if (fields.Contains(","))
            {
                var subPanel = new StackPanel();

                foreach (string subField in fields.Split(','))
                {
                    FrameworkElement subControl = GetControlByFields(subField);

                    if (subControl != null)
                    {
                        subPanel.Children.Add(subControl);
                    }
                }

                return new ScrollViewer
                    {
                        Content = subPanel,
                        HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto
                    };
            }

            // Side-by-side layout. Without '*', a one-row UniformGrid gives each property an equal
            // width. With '*', a DockPanel is used instead.
            if (fields.Contains("+"))
            {
                FrameworkElement lastSubControl = null;
                Dock lastDock = Dock.Left;
                string[] fieldsArray = fields.Split(new[] {'+'});
                Panel propertyPanel = new UniformGrid {Rows = 1};
                // At this depth the string has no ';', ':' or ',', so any '*' must belong to one
                // of the '+' siblings.
                if (fields.Contains("*"))
                {
                    propertyPanel = new DockPanel();
                }

                foreach (string subField in fieldsArray)
                {
                    string subFieldToUse = subField;
                    // The '*' property is held back and added after all others, so a DockPanel
                    // lets it fill the remaining space. With "A+B+C*", A and B dock left and C
                    // fills the rest. Only the last '*' property is kept. Properties after it dock
                    // right, so with "A*+B", B docks right and A fills the rest.
                    if (subFieldToUse.EndsWith("*"))
                    {
                        string subFieldToUse2 = subFieldToUse.Replace("*", "");
                        lastSubControl = GetControlByFields(subFieldToUse2);
                        lastDock = Dock.Right;
                    }
                    else
                    {
                        if (subFieldToUse.EndsWith("$"))
                        {
                            // The flag is set even while the property is skipped, so ReloadActions
                            // can still offer unlocking.
                            hasProtectedParameters = true;
                            if (!isUnlocked)
                            {
                                continue;
                            }
                        }

                        // Every '$' is removed before recursing, so the leaf branch does not check
                        // the property a second time.
                        subFieldToUse = subFieldToUse.Replace("$", "");

                        FrameworkElement subControl = GetControlByFields(subFieldToUse);

                        if (subControl != null)
                        {
                            propertyPanel.Children.Add(subControl);
                            // Attached Dock values only affect a DockPanel. In a UniformGrid they
                            // are set but have no effect.
                            DockPanel.SetDock(subControl, lastDock);
                        }
                    }
                }

                if (lastSubControl != null)
                {
                    propertyPanel.Children.Add(lastSubControl);
                }

                // Filtered leaves return childless Grids, which are Panels, so they are dropped
                // here and do not take a grid cell.
                return RemoveEmptyChildren(propertyPanel);
            }

            if (!String.IsNullOrEmpty(fields))
            {
                // A locked protected leaf returns an empty Grid and still records that protected
                // properties exist.
                if (fields.EndsWith("$"))
                {
                    hasProtectedParameters = true;
                    if (!isUnlocked)
                    {
                        return new Grid();
                    }
                }

                fields = fields.Replace("$", "");

                // The property is looked up by name with reflection on the runtime type of
                // currentObject.
                PropertyInfo property = currentObject.GetType().GetProperty(fields);
                // Returns null rather than an empty Grid, which lets the ':' branch show nothing
                // for a group that holds a single hidden property.
                if (domainFieldsController != null && !domainFieldsController.IsFieldVisible(fields))
                {
                    return null;
                }

                // The inherit argument is true, so the attribute is also found when it is declared
                // on an overridden property in a base class.
                var field = property.GetCustomAttributes(typeof (DomainFieldAttribute), true).
                                FirstOrDefault() as
                            DomainFieldAttribute;

                // ShowError reports the missing DomainFieldAttribute, and an empty Grid takes the
                // field's place.
                if (field == null)
                {
                    DialogUtils.ShowError(this, property.Name);
                    return new Grid();
                }

                // From here on, each attribute flag that does not match the licensed features or
                // product variant returns an empty Grid. The property is then hidden but keeps its
                // place in the layout.
                if (field.CreativeDesign)
                {
                    if (!DiLandApp.Core.LicensedFeatures.CreativeDesign)
                    {
                        // Creative Design is not available.
                        return new Grid();
                    }
                }

                if (field.DiLandOnly && DiLandApp.Core.SystemSettings.IsLanrenex)
                {
                    // DiLand only. In LANRENEX we must skip this.
                    return new Grid();
                }

                if (field.SelvaLorOnly && !DomainHelper.IsSelvaLorEnabled())
                {
                    return new Grid();
                }

                if (field.QualanexOnly && !DiLandApp.Core.SystemSettings.IsQualanex)
                {
                    return new Grid();
                }

                if (field.SLProOnly && !DiLandApp.Core.SystemSettings.IsSLPro)
                {
                    return new Grid();
                }
                // This check is inverted compared with the others: on AlviVik builds a field must
                // opt in through AlviVik, while elsewhere the flag is ignored.
                if (DiLandApp.Core.SystemSettings.IsAlviVik && !field.AlviVik)
                {
                    return new Grid();
                }

                if (field.HiddenInKisCube && DiLandApp.Core.SystemSettings.IsKisCube)
                {
                    return new Grid();
                }

                if (field.HiddenInSnapLabPlus && DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro)
                {
                    return new Grid();
                }

                if (field.IxvonoOnly)
                {
                    if (!DiLandApp.Core.SystemSettings.IsIxvonoPrintToolFamilyProduct)
                    {
                        // IXVONO only. In other cases we must skip this.
                        return new Grid();
                    }
                }
                if (field.KisOnly)
                {
                    if (!DiLandApp.Core.SystemSettings.IsKis)
                    {
                        // Kis only. In other cases we must skip this.
                        return new Grid();
                    }
                }

                // Properties that carry an implementation date are shown only when the core
                // feature set supports that date.
                if (field.ImplementationDate.HasContent() &&
                    !DiLandApp.Core.Features.IsFeatureSupportedByImplementationDate(field.ImplementationDate))
                {
                    return new Grid();
                }

                // Properties that carry a feature name are shown only when the core reports that
                // feature as supported.
                if (field.FeatureName.HasContent() && !DiLandApp.Core.Features.IsFeatureSupportedByPropertyName(field.FeatureName))
                {
                    return new Grid();
                }

                // LanrenexMatic fields stay visible on LANRENEX systems even when enhance support is
                // absent.
                if(field.LanrenexMatic && !DiLandApp.Core.SupportsLanrenexMaticEnhance && !DiLandApp.Core.SystemSettings.IsLanrenex)
                {
                    return new Grid();
                }

                // Bio properties need the Bio license.
                if (field.Bio && !DiLandApp.Core.IsBioLicensed)
                {
                    return new Grid();
                }

                // The control for the property is built from its attribute and name. Every such
                // control gets the shared HalfMargin resource.
                FrameworkElement element = GetControlByField(field, fields);
                element.Margin = halfMargin;

                return element;
            }

            // Reached for an empty piece such as the gap in "A,,B" or a trailing ';'. It yields an
            // empty Grid.
            return new Grid();
        }

        /// <summary>
        /// Removes only direct child Panels that have no children. Non-panel elements and deeper
        /// levels are left as they are.
        /// </summary>
        private FrameworkElement RemoveEmptyChildren(FrameworkElement element)
        {
            var panel = element as Panel;
            if (panel != null)
            {
                // ToList takes a snapshot, so removing children does not break the enumeration.
                foreach (Panel childPanel in panel.Children.OfType<Panel>().ToList())
                {
                    if (childPanel.Children.Count == 0)
                    {
                        panel.Children.Remove(childPanel);
                    }
                }
            }

            return element;
        }

        #endregion

        #region Property lists

        /// <summary>
        /// "Default" with an empty value comes first. It is followed by every culture with a
        /// non-empty name, sorted by display name. The invariant culture has an empty name, so it
        /// is skipped and does not repeat the Default value.
        /// </summary>
        private List<NameValue<string, string>> GetCultureInfos()
        {
            List<CultureInfo> cultures =
                CultureInfo.GetCultures(CultureTypes.AllCultures).OrderBy(x => x.DisplayName).ToList();
            var result = new List<NameValue<string, string>>();
            result.Add(new NameValue<string, string>("Default", string.Empty));

            foreach (CultureInfo ci in cultures.Where(x => x.Name.HasContent()))
            {
                result.Add(new NameValue<string, string>(ci.DisplayName, ci.Name));
            }

            return result;
        }

        private List<NameValue<string, string>> GetProductCultures()
        {
            IEnumerable<CultureInfo> cultures = DomainHelper.GetProductCultures();

            var result = new List<NameValue<string, string>>();

            foreach (CultureInfo ci in cultures)
            {
                // Each entry shows the English name and stores the two-letter language code, for
                // example "German" with "de".
                result.Add(new NameValue<string, string>(ci.EnglishName, ci.TwoLetterISOLanguageName));
            }

            return result;
        }

        private List<NameValue<string, string>> GetLanguages()
        {
            List<SelectLanguageInfo> cultures = SelectLanguageInfo.GetSelectLanguageInfos();

            var result = new List<NameValue<string, string>>();

            foreach (SelectLanguageInfo ci in cultures)
            {
                // Each entry shows the language's full name and stores its Id.
                result.Add(new NameValue<string, string>(ci.FullName, ci.Id));
            }

            return result;
        }

        private List<NameValue<string, string>> GetReceiptLanguages()
        {
            List<SelectLanguageInfo> cultures = SelectLanguageInfo.GetReceiptLanguageInfos();

            var result = new List<NameValue<string, string>>();

            foreach (SelectLanguageInfo ci in cultures)
            {
                // Same mapping as GetLanguages, but built from the receipt language list.
                result.Add(new NameValue<string, string>(ci.FullName, ci.Id));
            }

            return result;
        }

        private List<NameValue<string, string>> GetIxvonoPanoramaPrinters()
        {
            var result = new List<NameValue<string, string>>();

            // Only printers that support panorama are listed. Each is shown by its long name and
            // identified by its serial number.
            foreach (IxvonoPrinter printer in IxvonoHelper.GetPrinters(IxvonoPrinterType.All).Where(x => x.SupportsPanorama))
            {
                result.Add(new NameValue<string, string>(printer.LongReadableDeviceName, printer.SerialNumber));
            }

            return result;
        }

        private List<NameValue<string, string>> GetIxvonoPrinters(bool includeAuto)
        {
            var result = new List<NameValue<string, string>>();

            // The optional first entry uses the resource key itself as its name and has an empty
            // value.
            if (includeAuto)
            {
                result.Add(new NameValue<string, string>("S_Config_OutputProfileChannels_Ixvono_FixedPrinter_All",
                                                         string.Empty));
            }

            foreach (IxvonoPrinter printer in IxvonoHelper.GetPrinters(IxvonoPrinterType.All))
            {
                result.Add(new NameValue<string, string>(printer.LongReadableDeviceName, printer.SerialNumber));
            }

            return result;
        }

        private List<NameValue<string, string>> GetIxvonoPrinterModels()
        {
            var result = new List<NameValue<string, string>>();

            // Entries are one per readable model name, with name and value the same, so two
            // printers of one model give a single entry.
            foreach (string printerName in IxvonoHelper.GetPrinters(IxvonoPrinterType.All).Select(x => x.ReadableDeviceName).Distinct())
            {
                result.Add(new NameValue<string, string>(printerName, printerName));
            }

            return result;
            
        }
        /// <summary>
        /// The list is lazy. The printer kinds (none, the ESC/POS printers, the installed printers,
        /// Server, TicketPrint) and the serial numbers of the IXVONO devices are merged, without
        /// removing duplicates.
        /// </summary>
        private IEnumerable<string> GetReceiptPrinters()
        {
            // As an iterator, every enumeration calls GetPrinterKinds and IxvonoHelper.GetPrinters
            // again.
            foreach (string str in this.GetPrinterKinds())
            {
                yield return str;
            }
            foreach (IxvonoPrinter printer in IxvonoHelper.GetPrinters(IxvonoPrinterType.All))
            {
                yield return printer.SerialNumber;
            }
        }

        private List<NameValue<string, string>> GetIpAddresses()
        {
            var result = new List<NameValue<string, string>>();

            // The Auto entry has an empty value and comes before any address.
            result.Add(new NameValue<string, string>("S_Config_OutputProfileChannels_IpAddress_Auto", string.Empty));

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Only Wi-Fi and Ethernet adapters count, so loopback and tunnel adapters are left
                // out. The adapter's operational status is not checked.
                if (nic.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                    nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                {
                    foreach (UnicastIPAddressInformation ipAddress in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (ipAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                        {
                            result.Add(new NameValue<string, string>(ipAddress.Address.ToString(), ipAddress.Address.ToString()));
                        }
                    }
                }
            }

            return result;
        }

        #endregion

        private void notifyPresentationChanged_PresentationChanged(object sender, EventArgs e)
        {
            // The sender must implement INotifyPresentationChanged, or the cast throws.
            var notifyPresentationChanged = (INotifyPresentationChanged) sender;

            string fields = notifyPresentationChanged.GetFields();

            // The layout source is chosen by product variant. When both flags are set, AlviVik wins
            // because it is assigned last.
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLabButNotSLPro)
            {
                // SnapPrint is active.
                fields = notifyPresentationChanged.GetPrintToolFields();
            }
            if (DiLandApp.Core.SystemSettings.IsAlviVik)
            {
                fields = notifyPresentationChanged.GetAlviVikFields();
            }

            // Rendering has to come before ReloadActions, because it sets the
            // hasProtectedParameters flag that the button rebuild reads.
            Container.Content = GetControlByFields(fields);

            ReloadActions();
        }

        /// <summary>
        /// An empty or null time is accepted. Otherwise the time needs two-digit hours from 00 to
        /// 23, a '.' or ':' separator and minutes from 00 to 59. "07:30" and "23.59" pass, while
        /// "24:00" and "7:30" fail.
        /// </summary>
        private bool IsShutdownTimeValid(string shutdownTime)
        {
            return String.IsNullOrEmpty(shutdownTime) ||
                   Regex.Match(shutdownTime, @"^((([0-1]\d)|([0-2][0-3]))[.:][0-5]\d)$").Success;
        }

        /// <summary>
        /// The handler is added on Loaded and removed on Unloaded, so subscriptions stay paired
        /// with the view's lifetime in the visual tree.
        /// </summary>
        private void WhenLoaded(object sender, RoutedEventArgs e)
        {
            if (domainFieldsController != null)
            {
                domainFieldsController.FieldsChanged += domainFieldsController_FieldsChanged;
            }
        }

        private void WhenUnloaded(object sender, RoutedEventArgs e)
        {
            if (domainFieldsController != null)
            {
                domainFieldsController.FieldsChanged -= domainFieldsController_FieldsChanged;
            }
        }

        /// <summary>
        /// Forwards the notification only when the edited object implements IFieldsChanged.
        /// Otherwise it does nothing.
        /// </summary>
        private void OnFieldsChanged()
        {
            var fieldsChanged = currentObject as IFieldsChanged;
            if (fieldsChanged != null)
            {
                fieldsChanged.OnFieldsChanged();
            }
        }

        /// <summary>
        /// Masks text for display by repeating "#" as many times as the text has characters. A null
        /// value shows a single space. ConvertBack returns the value unchanged.
        /// </summary>
        private class MyPasswordConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                if (value != null)
                {
                    return StringUtils.Repeat("#", value.ToString().Length);
                }

                return " ";
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value;
            }
        }

        /// <summary>
        /// Shows a bool as the localized yes or no text, and a null value as null. A non-bool value
        /// makes the cast throw. ConvertBack returns the text unchanged, not a bool.
        /// </summary>
        private class MyBooleanConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var trueCondition = ValnoRa.Base.Lang.LocManager.GetString("S_Texts_Yes");
                var falseCondition = ValnoRa.Base.Lang.LocManager.GetString("S_Texts_No");

                if (value != null)
                {
                    if (!(bool) value)
                    {
                        return falseCondition;
                    }
                    return trueCondition;
                }
                return null;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                return value;
            }
        }
    }
}
