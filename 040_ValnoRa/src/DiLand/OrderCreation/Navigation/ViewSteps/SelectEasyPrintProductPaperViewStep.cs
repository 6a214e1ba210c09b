/*
 * Offers the paper choices for an easy-print gadget, one option per name in gadget.Carte, each
 * priced by the PrezziCarte entry at the same position and given an icon that is built only when
 * the option's content is requested. Picking an option stores the paper name and its extra unit
 * price in the shared order view state, then moves on to the next view.
 */
using System;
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
	class SelectEasyPrintProductPaperViewStep : SelectEasyPrintProductOptionViewStep
	{
		public SelectEasyPrintProductPaperViewStep()
		{
			Title = "S_Views_SelectEasyPrintProductPaper_Title";
		}

		protected override IEnumerable<EasyPrintProductOption> GetOptions(Gadget gadget)
		{
			foreach (string valueToUse in gadget.Carte)
			{
				// IndexOf returns the first match, so a paper name listed twice gets the first
				// entry's price. PrezziCarte must be at least as long as Carte, or this index
				// throws.
				decimal additionalUnitPrice = gadget.PrezziCarte[gadget.Carte.IndexOf(valueToUse)];
				yield return new EasyPrintProductOption(valueToUse, additionalUnitPrice, 
					loadImages => new ButtonContentContext { Icon = GetDefaultIcon(gadget.Nome, valueToUse) });
			}
		}

		protected override void SelectOption(object argument)
		{
			EasyPrintProductOption option = (EasyPrintProductOption)argument;

			ViewNavigator.ViewState.EasyPrintPaper = option.Name;
            ViewNavigator.ViewState.EasyPrintPaperAdditionalUnitPrice = option.AdditionalUnitPrice;
			ViewNavigator.ActivateNextView();
		}

		private ImageSource GetDefaultIcon(string product, string paper)
		{
			// The product-specific name ("Mug-Glossy§icon.png" for product "Mug" and paper
			// "Glossy") is passed ahead of the paper-only name "Glossy§icon.png".
			return GetFirstExistingFileImage(product + "-" + paper + "§icon.png", paper + "§icon.png");
		}
	}
}
