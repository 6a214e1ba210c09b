/*
 * Offers a quick choice of passport photo document for the default country, plus an entry for all
 * other countries, and stores the chosen Props in the view state. Countries are read from the
 * passport photos file each time the options are built. The default country becomes either a
 * direct option or a category of its documents. All buttons share one icon, loaded once in the
 * constructor.
 */
using System;
using System.Linq;
using System.Windows.Media.Imaging;
using ValnoRa.Base;
using ValnoRa.Base.Configuration;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.WindowsApp;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectInternationalPassportPhotosParamsViewStep : SelectOptionViewStep
    {
        readonly BitmapSource icon;

        public SelectInternationalPassportPhotosParamsViewStep()
        {
            Title = "S_Views_SelectInternationalPassportPhotosParams_Title";
            icon = GetImageHelper.GetImage("Icons", "PassportPhotos.png");
        }

        protected override void AddOptions(Action<Option> add)
        {
            var countries = DomainHelper.GetInternationalPassportPhotos(DiLandApp.Core.FileSystemEntries.PassportPhotosFile.FullName);
            // Only the first country flagged IsDefault is offered. If no country is flagged, only
            // the other-countries button appears.
            var defaultCountry = countries.FirstOrDefault(x => x.IsDefault);
            if (defaultCountry != null)
            {
                add(GetCountryOption(defaultCountry));
            }
            // This option's null argument leaves InternationalPassportPhotosParams null, which
            // lets the all-countries step show next.
            add(new Option(new ButtonContentContext(LocManager.GetString("S_Views_SelectInternationalPassportPhotosParams_OtherCountries")) { Icon = icon }, null));
        }

        protected override bool Display()
        {
            if (DiLandApp.Core.SystemSettings.IsIxvonoQuickLab)
            {
                return false;
            }
            return ViewNavigator.ViewState.Product is InternationalPassportPhotoProduct;
        }

        protected override void SelectOption(object argument)
        {
            ViewNavigator.ViewState.InternationalPassportPhotosParams = argument as Props;
            ViewNavigator.ActivateNextView();
        }

        private Option GetCountryOption(PassportPhotoCountry c)
        {
            // A country with a single document can be selected directly. Otherwise the country
            // becomes a category whose children carry each document's Props, and a country with no
            // documents yields an empty category.
            if (c.Documents.Count == 1)
            {
                var d = c.Documents.Single();
                return new Option(new ButtonContentContext(c.DisplayName) { Icon = icon }, d.Props);
            }
            else
            {
                var option = new Option(new ButtonContentContext(c.DisplayName) { Icon = icon }, null)
                {
                    IsCategory = true
                };

                foreach(var d in c.Documents)
                {
                    option.Children.Add(new Option(new ButtonContentContext(d.DisplayName) { Icon = icon }, d.Props));
                }

                return option;
            }
        }
    }
}
