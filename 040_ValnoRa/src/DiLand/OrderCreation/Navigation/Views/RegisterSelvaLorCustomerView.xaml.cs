/*
 * Collects a new customer's registration details in a templated WPF control, checks them, and
 * registers the customer through a remote service. On success, it stores the chosen user name and
 * password on the SelvaLor output profile. Confirm runs its checks in a fixed order and stops at
 * the first failure with a message. It then calls RegisterCustomer and treats a null result as
 * success. The country code lives in a template text box that OnApplyTemplate must locate before
 * Confirm can read it. Pressing the mouse on that box opens a country chooser that writes the
 * picked two-letter code back into it.
 */
#region Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using DevExpress.Xpo;

using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.Base.ComponentModel;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.SelvaLor;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WebReferences;

#endregion

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class RegisterSelvaLorCustomerView : OrderViewBase, IConfirmable
    {
		#region Variables
		/// <summary>
		/// Assigned in OnApplyTemplate from the template part PART_CountryCode; Confirm and the
		/// registration input read its Text, so it must be set before Confirm runs.
		/// </summary>
		private TextBox countryCodeTextBox;
		#endregion
		#region Properties

		public string City { get; set; }
        public string ConfirmPassword { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Password { get; set; }
        public string Phone { get; set; }
        public string PostalCode { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string UserName { get; set; }

        #endregion

        #region Constructors

        static RegisterSelvaLorCustomerView()
        {
            // Makes WPF look up the default style keyed by this type, and that style supplies the
            // template holding PART_CountryCode.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RegisterSelvaLorCustomerView), new FrameworkPropertyMetadata(typeof(RegisterSelvaLorCustomerView)));
        }        

        public RegisterSelvaLorCustomerView()
            : base(null)
        {
        }

        #endregion

        #region Public Methods

        public bool Confirm()
        {
            // Street2 is not in this list, so it is the only field the form lets stay blank.
            var fields = 
                new[]
                {
                    this.UserName, 
                    this.Password, 
                    this.ConfirmPassword,
                    this.Email,
                    this.Phone,
                    this.Street1,
                    this.PostalCode,
                    this.countryCodeTextBox.Text,
                    this.FirstName,
                    this.LastName,
                    this.City
                };

            // A field counts as empty when nothing remains after trimming, so input made only of
            // spaces, such as "   ", is rejected here.
            var emptyFieldExists = 
                fields.Any(
                    x =>
                        x.OrDefault().Trim().IsNullOrEmpty());

            if (emptyFieldExists)
            {
                ViewUtils.ShowMessage(
                    this,
                    "Please complete all the fields.",
                    MessageBoxButton.OK,
                    result => { });

                return false;
            }

            if (this.Password.OrDefault().Trim().IsNullOrEmpty())
            {
                ViewUtils.ShowMessage(
                    this,
                    "Password cannot be empty. Please insert a valid password.",
                    MessageBoxButton.OK,
                    result => { });

                return false;
            }

            // Ordinal comparison, so case and culture matter: "Secret" and "secret" do not match.
            if (!string.Equals(this.Password, this.ConfirmPassword, StringComparison.Ordinal))
            {
                ViewUtils.ShowMessage(
                    this,
                    "Please verify that your password is well retyped.",
                    MessageBoxButton.OK,
                    result => { });

                return false;
            }

            // Whether the address is well formed is left to CommonUtils.IsValidEmail.
            if (this.Email.OrDefault().Trim().IsNullOrEmpty() || !CommonUtils.IsValidEmail(this.Email))
            {
                ViewUtils.ShowMessage(
                    this,
                    "E-mail is empty or inalid. Please insert a valid e-mail.",
                    MessageBoxButton.OK,
                    result => { });

                return false;
            }

            // The navigator's shared view state supplies the unit of work; the profile change and
            // its commit both happen in it.
            var viewState = this.ViewNavigator.ViewState;

            var unitOfWork = viewState.UnitOfWork;

            // First() throws if no SelvaLor output profile exists in this unit of work.
            var selvaLorOutputProfile =
                unitOfWork
                    .GetOutputProfiles()
                    .OfType<SelvaLorOutputProfile>()
                    .First();

            var proxies = ProxyManager.GetProxies();

            var remoteService = proxies.RemoteService;

            // The account code comes from the profile, the country from the text box, and every
            // other value straight from the form properties.
            var registrationResult =
                remoteService
                    .RegisterCustomer(
                        new WebReferences.RemoteServiceProxy.RegisterCustomerInput()
                        {
                            AccountCode = selvaLorOutputProfile.AccountCode,
                            UserName = this.UserName,
                            Password = this.Password,
                            Street1 = this.Street1,
                            Street2 = this.Street2,
                            City = this.City,
                            PostalCode = this.PostalCode,
                            FirstName = this.FirstName,
                            LastName = this.LastName,
                            Email = this.Email,
                            Phone = this.Phone,
                            Country = this.countryCodeTextBox.Text
                        });

            // A null result means success; any other result is treated as an error description and
            // appended to the failure message.
            if (registrationResult == null)
            {
                // Credentials are written to the profile only after the service accepts them, then
                // committed together.
                selvaLorOutputProfile.UserName = this.UserName;
                selvaLorOutputProfile.Password = this.Password;

                unitOfWork.CommitChanges();

                // Moving to the next view waits until the user dismisses this message.
                ViewUtils.ShowMessage(
                    this,
                    "Registration successfully completed! Thank you!",
                    MessageBoxButton.OK,
                    result => this.ViewNavigator.ActivateNextView());
            }
            else
            {
                ViewUtils.ShowMessage(
                    this,
                    "Something wrong in the registration. Please check your parameters.\n\n" + registrationResult,
                    MessageBoxButton.OK,
                    result => { });
            }

            // Returns false on every path, success included, so the caller does not advance on its
            // own; navigation happens only in the success callback above.
            return false;
        }

        #endregion

        #region Protected Methods

        public override void OnApplyTemplate()
        {
			base.OnApplyTemplate();

			// The cast requires the template part to be a TextBox.
			countryCodeTextBox = (TextBox)this.GetTemplateChild("PART_CountryCode");
			countryCodeTextBox.PreviewMouseDown += (sender, e) => ManageCountryCode("S_Views_EndUserInformation_EndUserCountryCode", (TextBox)sender);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// handles the country code selection process
		/// </summary>
		private void ManageCountryCode(string header, TextBox textBox)
		{
			// Each country becomes a pair whose name is its NativeName, shown to the user, and
			// whose value is its TwoLetterISORegionName, written to the box.
			var countryList = new List<NameValue<string, string>>();
			var countries = DomainHelper.GetAllCountries();
			foreach (var it in countries)
			{
				countryList.Add(new NameValue<string, string>(it.Attribute("NativeName").Value, it.Attribute("TwoLetterISORegionName").Value));
			}
			NameValue<string, string> nameValueElement = null;
			// Picks the entry to preselect. If the box holds text, only an exact code match
			// counts, with no fallback to the current region. Otherwise the current region's code
			// is used. With no match the element stays null.
			foreach (var it in countryList)
			{
				if (StringUtils.HasContent(textBox.Text))
				{
					if (!it.Value.Equals(textBox.Text))
						continue;
					nameValueElement = it;
					break;
				}
				else if (it.Value.Equals(RegionInfo.CurrentRegion.TwoLetterISORegionName))
				{
					nameValueElement = it;
					break;
				}
			}

			// "Name" names the property the chooser displays for each pair.
			var content = new ChooserProcessView(countryList, "Name", nameValueElement);

			ViewUtils.OpenDialog(this, header, content,
				() =>
				{
					// Runs when the dialog is confirmed, and the cast expects the selection to be
					// one of the pairs built above.
					textBox.Text = ((NameValue<string, string>)content.SelectedItem).Value;
				});
		}
		#endregion
	}
}
