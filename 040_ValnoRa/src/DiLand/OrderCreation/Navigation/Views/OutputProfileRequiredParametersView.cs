/*
 * Edits the fields that an output profile lists as initially configurable and required, building
 * one bound text box per field when the template is applied. The profile is loaded by key into the
 * view's own unit of work, and that unit of work is what Confirm commits. Confirm commits first,
 * then checks for required fields that are still missing; in that case it asks the user, activates
 * the next view only if they confirm, and returns false.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.ComponentModel;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class OutputProfileRequiredParametersView : OrderViewBase, IConfirmable
    {
        #region ctors

        private UnitOfWork unitOfWork = new UnitOfWork();

        static OutputProfileRequiredParametersView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (OutputProfileRequiredParametersView),
                                                     new FrameworkPropertyMetadata(
                                                         typeof (OutputProfileRequiredParametersView)));
        }

        public OutputProfileRequiredParametersView(object outputProfileKey) : this()
        {
            outputProfile = unitOfWork.GetObjectByKey<OutputProfile>(outputProfileKey);
        }

        public OutputProfileRequiredParametersView() : base(null)
        {

        }

        #endregion

        #region IConfirmable Members

        public bool Confirm()
        {
            unitOfWork.CommitChanges();

            if (outputProfile.HasMissingInitialConfigurableAndRequiredFields())
            {
                ViewUtils.ShowConfirmation(this,
                                           "S_Views_OutputProfileRequiredParameters_HasMissing",
                                           () => ViewNavigator.ActivateNextView());
                return false;
            }
            return true;
        }

        #endregion

        #region public methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Panel panel = (Panel) GetTemplateChild("PART_Panel");

            string fieldsToBeDisplayed = outputProfile.GetInitialConfigurableAndRequiredFields();
            // The field list is split on commas, and an entry containing '+' puts its fields side
            // by side in a one-row UniformGrid. For example, "Name,Street+Zip" gives a Name row
            // followed by one row holding Street and Zip.
            foreach (string name in fieldsToBeDisplayed.Split(','))
            {
                if (name.Contains("+"))
                {

                    UniformGrid grid = new UniformGrid() { Rows = 1 };
                    foreach (string s in name.Split('+'))
                    {
                        grid.Children.Add(GetField(s));
                    }
                    panel.Children.Add(grid);
                    continue;
                }

                panel.Children.Add(GetField(name));
            }

            // The logo image part is optional; without it no logo is loaded.
            Image image = GetTemplateChild("PART_Image") as Image;
            if (image != null)
            {
                image.Source = outputProfile.GetLogoImage();
            }
        }

        /// <summary>
        /// Binds the text box's Text to the profile property with the given name and uses that
        /// property's DomainFieldAttribute header, localized through LocManager, as the caption;
        /// without the attribute the raw field name is shown.
        /// </summary>
        private FrameworkElement GetField(string field)
        {
            TextBox textBox = new TextBox { DataContext = outputProfile };
            textBox.SetBinding(TextBox.TextProperty, field);
            PropertyInfo property = outputProfile.GetType().GetProperty(field);
            DomainFieldAttribute attribute =
                property.GetCustomAttributes(typeof (DomainFieldAttribute), true).FirstOrDefault() as
                DomainFieldAttribute;
            string header = field;
            if (attribute != null)
            {
                header = LocManager.GetString(attribute.Header);
            }
   

            HeaderedContentControl ctl = new HeaderedContentControl
                      {
                          Header = header,
                          Margin = new Thickness(3),
                          Content = textBox
                      };

            return ctl;
        }

        #endregion

        #region private fields

        private readonly OutputProfile outputProfile;

        #endregion
    }
}
