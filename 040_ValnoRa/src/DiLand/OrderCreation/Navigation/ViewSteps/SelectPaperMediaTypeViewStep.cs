/*
 * Lets the user pick a paper media type that then filters the product list. If the core features
 * lack media-type support, one untitled Normal option is the only entry. Otherwise the step keeps
 * the media types that have at least one product that is both ComputedVisible and visible under
 * the current view state. These are listed in a fixed order. Whether the step shows at all depends
 * on a separate settings flag. A selection sets both the view-state filter and the static
 * OrderableObject.CurrentPaperMediaType.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.Base.WindowsApp;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using PaperMediaType = ValnoRa.DiLand.Library.Domain.PaperMediaType;
using DevExpress.Xpo;
using ValnoRa.DiLand.OrderCreation;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
	class SelectPaperMediaTypeViewStep : SelectOptionViewStep
	{
		public SelectPaperMediaTypeViewStep()
		{
			Title = "S_Views_SelectProduct_Title";
		}

		protected override void AddOptions(Action<Option> add)
		{
			Option prodAllTypeOption;	
			{
				prodAllTypeOption = new Option(new ButtonContentContext { Title = string.Empty }, PaperMediaType.Normal);
	
				// Without media-type support a single untitled "Normal" option is offered,
				// which places no filter on the product list.
				if(!DiLandApp.Core.Features.SupportsPaperMediaTypes)
				{
					add(prodAllTypeOption);
					return;
				}
			}

			OrderViewState state = ViewNavigator.ViewState;
			List<PaperMediaType> paperMediaTypeList = new List<PaperMediaType>();
			// Products are grouped by media type. A type counts when at least one of its products
			// passes SelectProductViewStep.IsProductVisible for the current state.
			foreach (var group in new XPCollection<Product>(state.UnitOfWork).Where(x => x.ComputedVisible).GroupBy(x => x.PaperMediaType))
				if (group.Any(x => SelectProductViewStep.IsProductVisible(x, state)))
					paperMediaTypeList.Add(group.Key);

			// This array fixes the display order. A type found among the products but missing from
			// the array gets no option.
			foreach (var type in new[] { PaperMediaType.Normal, PaperMediaType.Metallic, PaperMediaType.Perfo1, PaperMediaType.Perfo2, PaperMediaType.Perfo3, PaperMediaType.Sticker, PaperMediaType.SuperMatte })
			{
				// This check only matters on the first pass. With no qualifying type, the untitled
				// Normal fallback is added once and the loop ends, so the list is never empty.
				if (paperMediaTypeList.Count == 0)
				{
					add(prodAllTypeOption);
					break;
				}

				if (paperMediaTypeList.Contains(type))
				{
					var image = PresentationHelper.GetImage("Icons/PaperMediaTypes/" + type.ToString() + ".png"); 
					string name = EnumUtils.GetStringValue(type);
					name = LocManager.GetString(name);
					// The localized name goes through the centimeter/inch conversion, following
					// DomainHelper.ShowNameInInches.
					name = DomainHelper.GetNameInCentimetersOrInches(name, DomainHelper.ShowNameInInches);
					
					var option = new Option(new ButtonContentContext { Title = name, Icon = image }, type);
					add(option);
				}
			}
		}

		protected override bool Display()
		{
			// Visibility depends on the settings flag alone, not on the feature check used in
			// AddOptions.
			if(DiLandApp.Core.Settings.SupportsPaperMediaTypeSelection)
	            return true;
	        return false;
		}

		protected override void SelectOption(object argument)
		{
            OrderViewState state = ViewNavigator.ViewState;
            PaperMediaType type = (PaperMediaType)argument;
            state.FilterByPaperMediaType = type;
            // The type is also written to a static on OrderableObject, so code outside this view
            // state sees the current media type.
            OrderableObject.CurrentPaperMediaType = type;

			ViewNavigator.ActivateNextView();
		}
	}
}
