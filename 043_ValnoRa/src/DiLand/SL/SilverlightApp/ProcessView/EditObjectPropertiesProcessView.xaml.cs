/*
 * Builds an editing panel for a chosen set of properties on any object, adding a localized label
 * and an input control for each one. The constructor reflects over the comma-separated property
 * names and keeps only those that are readable, writable and marked with DomainFieldAttribute. For
 * each kept property, GetControlBy picks a control from the attribute's field type. Every control
 * is bound two-way to the object, so edits are written into it while the user works. Confirm
 * always returns true. Enum choices become localized combo box items through CreateComboBox and
 * GetStringValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Media;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using ValnoRa.Base.ComponentModel;
using ValnoRa.Base.Utils;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using System.Linq;
using ValnoRa.Base.IO;
using ValnoRa.Base.SL.Compatibility;

namespace ValnoRa.DiLand.SL.SilverlightApp.ProcessView
{
    public partial class EditObjectPropertiesProcessView: UserControl, IConfirmable
    {
        public EditObjectPropertiesProcessView()
        {
            InitializeComponent();
        }

        public EditObjectPropertiesProcessView(object obj, string properties)
            :this()
        {
            var type = obj.GetType();

            // Names are not trimmed, so in "IsColor, Paper" the second name is " Paper". That name
            // matches no property, and it is skipped like any unknown or read-only name.
            foreach (var property in properties.Split(','))
            {
                var prop = type.GetProperty(property);
                if (prop != null && prop.CanRead && prop.CanWrite)
                {
                    
                    // Inherited attributes count, and only the first one found is used. A property
                    // without the attribute gets no row at all.
                    DomainFieldAttribute attr =
                        prop.GetCustomAttributes(typeof(DomainFieldAttribute),
                                                 true).FirstOrDefault() as DomainFieldAttribute;

                    if (attr != null)
                    {
                        TextBlock tb = new TextBlock
                                           {Text = LocManager.GetString(attr.Header), Foreground = new SolidColorBrush(Colors.White)};
                        // Each label is followed directly by its control, so rows stack in sp in
                        // the order the names were given.
                        sp.Children.Add(tb);

                        var element = GetControlBy(attr.FieldType, obj, property);
                        sp.Children.Add(element);
                    }
                }
            }
        }

        #region IConfirmable

        public bool Confirm()
        {
            // No validation happens here, because the bindings have already pushed each edit into
            // the object.
            return true;
        }

        #endregion


      

        /// <summary>
        /// Combo boxes list exactly the values passed, in that order. Each default(T) is that
        /// enum's zero value. Any field type without a case falls back to a plain text box.
        /// </summary>
        public FrameworkElement GetControlBy(DomainFieldType fieldType, object obj, string property)
        {
            switch (fieldType)
            {
                case DomainFieldType.Boolean:
                    CheckBox cb = new CheckBox();
                    // The binding path is the property name itself, read from obj as the source.
                    Binding boolBinding = new Binding(property) { Source = obj, Mode = BindingMode.TwoWay };
                    cb.SetBinding(CheckBox.IsCheckedProperty, boolBinding);
                    return cb;
                case DomainFieldType.ProductPaperType:
                    return CreateComboBox(property, obj,
                                   default(ProductPaperType),
                                   ProductPaperType.Glossy,
                                   ProductPaperType.Matte);
                case DomainFieldType.QuickBookNumberOfPagesMode:
                    // Auto is listed first, before the zero value, so it appears at the top of the
                    // list.
                    return CreateComboBox(property, obj, QuickBookNumberOfPagesMode.Auto, default(QuickBookNumberOfPagesMode));
                case DomainFieldType.QuickBookStyle:
                    return CreateComboBox(property, obj, default(QuickBookStyle), QuickBookStyle.Creative); 
                case DomainFieldType.FlexyImageStretchMode:
                    return CreateComboBox(property, obj, default(FlexyImageStretchMode), FlexyImageStretchMode.Uniform);
                case DomainFieldType.ProductNameUnitOfMeasure:
                    return CreateComboBox(property, obj, default(ProductNameUnitOfMeasure), ProductNameUnitOfMeasure.Inches);

                case DomainFieldType.AutoRedEyeCorrectionMode:
                    return CreateComboBox(property, obj, default(AutoRedEyeCorrectionMode), AutoRedEyeCorrectionMode.EnabledWithoutPreview, AutoRedEyeCorrectionMode.EnabledWithPreview);
                case DomainFieldType.IxvonoResolution:
                    return CreateComboBox(property, obj, default(IxvonoResolution), IxvonoResolution.Resolution300x600);
                case DomainFieldType.Language:
                    // Each item shows the language's FullName but stores its Id, so the bound
                    // property receives the Id string.
                    var selectLanguageInfos = Utils.GetSelectLanguageInfos();
                    var nvs = new List<NameValue<string, string>>();
                    foreach (var selectLanguageInfo in selectLanguageInfos)
                    {
                        nvs.Add(new NameValue<string, string>(selectLanguageInfo.FullName, selectLanguageInfo.Id));
                    }

                    return CreateComboBoxFromItems(property, obj, nvs);

                case DomainFieldType.ColorProfile:
                    // A read-only text box shows the chosen profile's file name, and two buttons
                    // let the user replace it or clear it.
                    DockPanel dp = new DockPanel();
                    var text = new TextBox
                                   {
                                       IsReadOnly = true
                                   };

                    var btnAddColorProfile = new Button{Content="browse"};
                    var btnRemoveColorProfile = new Button { Content = "remove", Margin = (Thickness)this.FindResource("LeftMargin") };
                    btnAddColorProfile.Click += (sender, e) =>
                                                    {
                                                        var sourceFi =
                                                            DialogUtils.SelectFileToOpen("colorProfiles", "ICM|*.icm");
                                                        if (sourceFi != null)
                                                        {
                                                            // The picked file is copied into the repository's
                                                            // resources directory under a name unique there.
                                                            // Only that name, not a full path, ends up in the
                                                            // property.
                                                            var destAddress =
                                                                DiLandRepository.Current.ResourcesDirectory.
                                                                    GetUniqueChildFile(sourceFi.Name);
                                                            sourceFi.CopyTo(destAddress.FullName, true);
                                                            text.Text = destAddress.Name;
                                                        }
                                                    };
                    btnRemoveColorProfile.Click += (sender, e) =>
                                                       {
                                                           // Clearing the text writes an empty string back to
                                                           // the property through the binding.
                                                           text.Text = String.Empty;
                                                       };
                    // Right-docked children stack from the right edge in the order added: remove
                    // ends up outermost, browse sits left of it, and the text box fills the
                    // remaining space.
                    DockPanel.SetDock(btnRemoveColorProfile, Dock.Right);
                    DockPanel.SetDock(btnAddColorProfile, Dock.Right);
                    dp.Children.Add(btnRemoveColorProfile);
                    dp.Children.Add(btnAddColorProfile);
                    dp.Children.Add(text);
                    // The PropertyChanged trigger matters because the text changes in code, not by
                    // typing. With the default trigger, which waits for focus to leave the box,
                    // the browse and remove results might never reach obj.
                    var colorProfileTextBinding = new Binding(property) { Mode = BindingMode.TwoWay, Source = obj, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged };
                    text.SetBinding(TextBox.TextProperty, colorProfileTextBinding);
                    return dp;
                default:
                    // This text box keeps the default trigger, so obj is updated when the box
                    // loses focus.
                    var textBox = new TextBox();
                    var textBinding = new Binding(property) { Mode = BindingMode.TwoWay, Source = obj };
                    textBox.SetBinding(TextBox.TextProperty, textBinding);
                    return textBox;
            }
        }

        /// <summary>
        /// For each value, the display name comes from GetStringValue and is then passed through
        /// LocManager, falling back to the unlocalized name via OrDefault. For example, Glossy with
        /// no attribute becomes "Glossy", and that is shown unless a localized string is found.
        /// SelectedValuePath "Value" makes the selection read and write the enum value itself.
        /// </summary>
        ComboBox CreateComboBox<T>(string property, object obj, params T[] args)
        {
            var combo = new ComboBox();
            var items = new List<NameValue<string, T>>();
            foreach (T arg in args)
            {
                var value = GetStringValue(arg);
                value = LocManager.GetString(value).OrDefault(value);
                items.Add(new NameValue<string, T>(value, arg));
            }

            combo.ItemsSource = items;
            combo.SelectedValuePath = "Value";
            combo.DisplayMemberPath = "Name";
            Binding binding = new Binding(property) { Source = obj };
            binding.Mode = BindingMode.TwoWay;
            combo.SetBinding(ComboBox.SelectedValueProperty, binding);
            return combo;
        }

        /// <summary>
        /// Works like CreateComboBox but takes ready-made name/value pairs and does no
        /// localization.
        /// </summary>
        ComboBox CreateComboBoxFromItems<T>(string property, object obj, List<NameValue<string, T>> items)
        {
            var combo = new ComboBox();
            combo.ItemsSource = items;
            combo.SelectedValuePath = "Value";
            combo.DisplayMemberPath = "Name";
            Binding binding = new Binding(property) {Source = obj};
            binding.Mode = BindingMode.TwoWay;
            combo.SetBinding(ComboBox.SelectedValueProperty, binding);
            return combo;
        }

        private string GetStringValue(object value)
        {
            Type type = value.GetType();
            // The enum member is found as a field named by its ToString() result.
            FieldInfo fi = type.GetField(value.ToString());
            StringValueAttribute[] attrs =
                fi.GetCustomAttributes(typeof(StringValueAttribute),
                                       false) as StringValueAttribute[];

            // The first StringValueAttribute wins. Without one, the member name is used, and the
            // fallback on the next line also applies when the attribute's string is treated as
            // empty by OrDefault.
            string sv = attrs.Length > 0 ? attrs[0].StringValue : value.ToString();
            return sv.OrDefault(value.ToString());
        }
         
    }
}
