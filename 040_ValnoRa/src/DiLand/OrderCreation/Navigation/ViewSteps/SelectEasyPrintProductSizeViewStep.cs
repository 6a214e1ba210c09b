/*
 * Offers the size choices for an easy-print gadget, one option per name in gadget.Taglie, each
 * with its icon built only when the option's content is requested. Picking a size stores only its
 * name in the shared order view state before moving to the next view. No price is stored here,
 * because sizes carry no extra cost.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Com.Calmelio;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using PaperMediaType = ValnoRa.DiLand.Library.Domain.PaperMediaType;
using DevExpress.Xpo;
using ValnoRa.DiLand.OrderCreation;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class SelectEasyPrintProductSizeViewStep : SelectEasyPrintProductOptionViewStep
    {
        public SelectEasyPrintProductSizeViewStep()
        {
            Title = "S_Views_SelectProductSize_Title";
        }

        protected override IEnumerable<EasyPrintProductOption> GetOptions(Gadget gadget)
        {
            foreach (string valueToUse in gadget.Taglie)
            {			
                // Sizes carry a zero additional unit price, unlike papers, which take theirs from
                // PrezziCarte.
                yield return new EasyPrintProductOption(valueToUse, 0, 
					loadImages => new ButtonContentContext { Icon = GetDefaultIcon(gadget.Nome, valueToUse) });
            }
        }

        protected override void SelectOption(object argument)
        {
            EasyPrintProductOption option = (EasyPrintProductOption)argument;

            ViewNavigator.ViewState.EasyPrintSize = option.Name;
            ViewNavigator.ActivateNextView();
        }

		private ImageSource GetDefaultIcon(string product, string size)
		{
            // The product-specific icon name comes first, then the one keyed on the size alone.
            return GetFirstExistingFileImage(product + "-" + size + "§icon.png", size + "§icon.png");
        }
    }
}
