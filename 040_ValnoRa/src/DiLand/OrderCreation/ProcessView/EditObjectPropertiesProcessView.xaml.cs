/*
 * Lets the user edit one object's properties in a WPF control that is built from a field list and
 * rebuilt from the same list when the object reports changed fields. The constructor captures a
 * localization manager from the owner's order view state. It then casts the edited object to
 * optional interfaces and fills Container from the field string. The Choose helpers open a chooser
 * dialog, write the picked value into a PropertyButton and signal OnFieldsChanged. The printer and
 * region helpers supply their option lists. Confirm gates leaving the view on the object's own
 * validation.
 */
#pragma warning disable 1591
namespace ValnoRa.DiLand.OrderCreation.ProcessView {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using ValnoRa.Base;
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.Base.IO;
    using static ValnoRa.Base.Lang;
    using ValnoRa.Base.Utils;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.Citizen;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand;
    using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
    using ValnoRa.DiLand.Library.Domain.Products;
    using ValnoRa.DiLand.OrderCreation.Helpers;
    using ValnoRa.DiLand.OrderCreation.Navigation;
    using ValnoRa.Base.WindowsApp.Navigation;


    /// <summary>
    /// Interaction logic for EditObjectPropertiesProcessView.xaml
    /// </summary>
    public partial class EditObjectPropertiesProcessView : UserControl, IConfirmable {

        /// <summary>
        /// Optional extra actions; stays null when the caller passes none, and is kept for
        /// ReloadActions after each rebuild.
        /// </summary>
        private readonly ICollection<EditObjectPropertiesAction> actions;

        /// <summary>
        /// The edited object; the constructor and Confirm probe it for INotifyPresentationChanged,
        /// IDomainFieldsController and IValidable.
        /// </summary>
        private readonly object currentObject;

        /// <summary>
        /// Null when the edited object does not implement IDomainFieldsController, because it is
        /// set with an as-cast.
        /// </summary>
        private readonly IDomainFieldsController domainFieldsController;

        /// <summary>
        /// Taken from the owner's navigator state and used to localize dialog titles and chooser
        /// entry names.
        /// </summary>
        private readonly ValnoRa.ZenmeNix.OrderCreation.Navigation.LocManager locManager;

        private bool hasProtectedParameters;

        /// <summary>
        /// Kept so that a field change can rebuild exactly the same layout that the constructor
        /// built.
        /// </summary>
        private string initialFields;

        private bool isUnlocked;

        public EditObjectPropertiesProcessView() {
            // Loads the XAML; the field-based constructor chains here so that Container exists
            // before content is assigned to it.
            this.InitializeComponent();
        }

        public EditObjectPropertiesProcessView(DependencyObject owner, object currentObject, string fields,
                                               ICollection<EditObjectPropertiesAction> actions = null) : this() {
            this.initialFields = fields;
            // The owner must resolve a view navigator for OrderViewState, otherwise construction
            // cannot get a LocManager.
            this.locManager = owner.GetViewNavigator<OrderViewState>().ViewState.LocManager;
            this.currentObject = currentObject;
            var notifyPresentationChanged = currentObject as INotifyPresentationChanged;
            if (notifyPresentationChanged != null) {
                notifyPresentationChanged.PresentationChanged += this.notifyPresentationChanged_PresentationChanged;
            }
            this.domainFieldsController = currentObject as IDomainFieldsController;
            // The layout is built once here and replaced entirely in
            // domainFieldsController_FieldsChanged.
            Container.Content = this.GetControlByFields(fields);
            this.actions = actions;
            this.ReloadActions();
            this.Loaded += this.WhenLoaded;
            this.Unloaded += this.WhenUnloaded;
        }

        /// <inheritdoc />
        public bool Confirm() {
            // Objects that are not IValidable, and validations that return null or no errors, are
            // accepted as they are.
            var validable = this.currentObject as IValidable;
            if (validable != null) {
                var errors = validable.Validate();
                if (errors != null && errors.Count > 0) {
                    // Builds a localized heading followed by one "- error" line per error key,
                    // then refuses confirmation by returning false.
                    var sb = new StringBuilder();
                    sb.AppendLine(ValnoRa.Base.Lang.LocManager.GetString("S_Config_Settings_ThereAreTheFollowingErrors"));
                    foreach (var error in errors) {
                        sb.AppendLine("- " + ValnoRa.Base.Lang.LocManager.GetString(error));
                    }
                    this.ShowMessage(sb.ToString());
                    return false;
                }
                else {
                    return true;
                }
            }
            else {
                return true;
            }
        }

        /// <summary>
        /// Shows each enum value under its localized string value and preselects the first entry
        /// equal to defaultEnumValue. When none match, no entry is preselected. On confirm, the
        /// chosen enum goes into result.Value and OnFieldsChanged is raised.
        /// </summary>
        private void ChooseEnumValues(DomainFieldAttribute field, PropertyButton result, Enum defaultEnumValue, params Enum[] enumValues) {
            var title = this.locManager.GetString(field.Header);
            var nameValues = new List<NameValue<string, Enum>>();
            string s;
            foreach (var enumValue in enumValues) {
                s = enumValue.GetStringValue();
                s = this.locManager.GetString(s);
                nameValues.Add(new NameValue<string, Enum>(s, enumValue));
            }
            NameValue<string, Enum> defaultValue = null;
            foreach (var nameValue in nameValues) {
                if (nameValue.Value.Equals(defaultEnumValue)) {
                    defaultValue = nameValue;
                    break;
                }
            }
            var chooserProcessView = new ChooserProcessView(nameValues, "Name", defaultValue, false);
            this.OpenDialog(title, field.HelpMessage, chooserProcessView, () => {
                result.Value = ((NameValue<string, Enum>)chooserProcessView.SelectedItem).Value;
                this.OnFieldsChanged();
            });
        }

        /// <summary>
        /// Renames the passed items to their localized names in place. In multi-selection mode it
        /// preselects items from the current ';'-joined value. Otherwise it preselects the item
        /// equal to defaultKeyValue.
        /// </summary>
        private void ChooseKeyValueValues<T>(DomainFieldAttribute field, PropertyButton result, T defaultKeyValue,
                                             bool multiSelection, params NameValue<string, T>[] values) {
            var title = this.locManager.GetString(field.Header);
            foreach (var nameValue in values) {
                nameValue.Name = this.locManager.GetString(nameValue.Name);
            }
            NameValue<string, T> defaultValue = null;
            var itemsSource = new List<NameValue<string, T>>();
            string s;
            string[] keyValues;
            // For example, if result.Value is "DE;FR" and the values are DE, FR and US, then
            // itemsSource receives DE and FR as preselected items.
            if (multiSelection && result.Value != null) {
                result.Value.ToString();
                foreach (var nameValue in values) {
                    s = result.Value.ToString();
                    if (s.HasContent()) {
                        keyValues = s.Split(';');
                        var contains = keyValues.Contains(nameValue.Value.ToString());
                        if (contains) {
                            itemsSource.Add(nameValue);
                        }
                    }
                }
            }
            else {
                foreach (var nameValue in values) {
                    // A null default matches only an entry whose value is also null; non-null
                    // values are compared with Equals.
                    if (nameValue.Value == null && defaultKeyValue == null) {
                        defaultValue = nameValue;
                        break;
                    }
                    else if (nameValue.Value != null) {
                        if (nameValue.Value.Equals(defaultKeyValue)) {
                            defaultValue = nameValue;
                            break;
                        }
                    }
                }
            }
            var chooserProcessView = new ChooserProcessView(values, "Name", defaultValue, multiSelection, itemsSource);
            this.OpenDialog(title, field.HelpMessage, chooserProcessView, () => {
                // Selected values are joined with ';'; for example, picking DE then FR gives
                // "DE;FR", and picking nothing gives an empty string.
                if (multiSelection) {
                    var keyValue = string.Empty;
                    foreach (NameValue<string, T> nameValue in chooserProcessView.SelectedItems) {
                        if (keyValue.HasContent()) {
                            keyValue += ";";
                        }
                        keyValue += nameValue.Value;
                    }
                    result.Value = keyValue;
                }
                else {
                    // The cast assumes the chooser returns a selected item when the dialog is
                    // accepted.
                    result.Value = ((NameValue<string, T>)chooserProcessView.SelectedItem).Value;
                }
                this.OnFieldsChanged();
            });
        }

        /// <summary>
        /// result.Value must be a string or null, because it is cast to string before being passed
        /// to SelectLanguagesProcessView. The dialog's Result is written back directly.
        /// </summary>
        private void ChooseLanguages<T>(DomainFieldAttribute field, PropertyButton result, T defaultKeyValue) {
            var title = this.locManager.GetString(field.Header);
            var selectLanguages = new SelectLanguagesProcessView((string)result.Value);
            this.OpenDialog(title, field.HelpMessage, selectLanguages, () => {
                result.Value = selectLanguages.Result;
            });
        }

        private void domainFieldsController_FieldsChanged(object sender, EventArgs e) {
            // Rebuilds the whole field layout from the original field string and then reloads the
            // action list.
            Container.Content = this.GetControlByFields(this.initialFields);
            this.ReloadActions();
        }

        private List<NameValue<string, string>> GetCalendarRegions() {
            // Regions are sorted by English name; each entry shows that name and carries the
            // two-letter ISO region code as its value.
            var regions = DomainHelper.GetCalendarRegions().OrderBy(x => x.EnglishName).ToList();
            var nameValues = new List<NameValue<string, string>>();
            foreach (var region in regions) {
                nameValues.Add(new NameValue<string, string>(region.EnglishName, region.TwoLetterISORegionName));
            }
            return nameValues;
        }

        private List<NameValue<string, string>> GetCitizenPanoramaPrinters() {
            var values = new List<NameValue<string, string>>();
            // Keeps only printers that support panorama; each entry shows the long device name and
            // carries the serial number as its value.
            foreach (var citizenPrinter in CitizenHelper.GetPrinters().Where(x => x.SupportsPanorama)) {
                values.Add(new NameValue<string, string>(citizenPrinter.LongReadableDeviceName, citizenPrinter.SerialNumber));
            }
            return values;
        }

        private List<NameValue<string, string>> GetCitizenPrinters(bool includeAuto) {
            var values = new List<NameValue<string, string>>();
            // The optional entry comes first, has an empty-string value and uses a localization
            // key as its name, which ChooseKeyValueValues localizes.
            if (includeAuto) {
                values.Add(new NameValue<string, string>("S_Config_OutputProfileChannels_Ixvono_FixedPrinter_All", string.Empty));
            }
            foreach (var ixvonoPrinter in CitizenHelper.GetPrinters()) {
                values.Add(new NameValue<string, string>(ixvonoPrinter.LongReadableDeviceName, ixvonoPrinter.SerialNumber));
            }
            return values;
        }
    }
}
#pragma warning restore 1591
