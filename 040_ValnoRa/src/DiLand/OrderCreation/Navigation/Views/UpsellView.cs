using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using ValnoRa.Base.Commanding;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.OrderCreation.Misc;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.ComponentModel;
using Elvozo;
using ValnoRa.Base.Collections;
using ValnoRa.Base.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views 
{
	/// <summary>
	/// Offers an extra product, showing the given preview elements and messages.
	/// </summary>
	public class UpsellView: OrderViewBase
	{
		readonly string message;
		readonly string minPriceMessage;
		readonly List<FrameworkElement> previewElements;
		readonly UpsellStrategy upsellStrategy;

		static UpsellView()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UpsellView), new FrameworkPropertyMetadata(typeof(UpsellView)));

		}
		public UpsellView(UpsellStrategy upsellStrategy, List<FrameworkElement> previewElements, string message, string minPriceMessage) : base(null)
		{
			this.upsellStrategy = upsellStrategy;
			this.previewElements = previewElements;
			this.message = message;
			this.minPriceMessage = minPriceMessage;
		}
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			var messageTextBlock = (TextBlock)GetTemplateChild("PART_MessageTextBlock");
			// message is a localization key, while minPriceMessage is shown as given and its block
			// is collapsed when empty.
			messageTextBlock.Text = LocManager.GetString(message);
			var minPriceTextBlock = (TextBlock)GetTemplateChild("PART_MinPriceTextBlock");
			if (minPriceMessage.HasContent()) {
				minPriceTextBlock.Text = minPriceMessage;
			} else {
				minPriceTextBlock.Visibility = Visibility.Collapsed;
			}
			var imagesPanel = (Panel)GetTemplateChild("PART_ImagesPanel");
			foreach (var element in previewElements) {
				// Each preview is scaled into the panel by a Viewbox; a WPF element can have only
				// one parent, so the elements must not already be in a tree.
				var viewBox = new Viewbox {
					Child = element,
					Margin = new Thickness(10)
				};
				imagesPanel.Children.Add(viewBox);
			}
		}
		protected override void RegisterCommands(CommandRegistry r)
		{
			base.RegisterCommands(r);

			r.Register("AddProduct", AddProduct);
		}
		void AddProduct()
		{
			var vn = ViewNavigator;
			OrderViewState vs = vn.ViewState;
			vs.Category = upsellStrategy.GetPresentationCategory(vs);
			// Resets selection position and filters so product selection starts fresh with no
			// photos selected.
			vs.SelectPhotosState.HorizontalOffset = 0;
			vs.SelectPhotosState.CurrentItem = null;
			vs.IsAddingProducts = true;
			vs.ShowEventsPhotoSourceInThisOrder = false;
			vs.FilterByProduct = null;
			vs.FilterByPaperType = null;
			vs.ShowPromotionalCodes = true;
			vs.SelectedPhotos.Clear();
			// History is cleared so going back does not return into the finished flow.
			vn.ClearHistory();
			vn.StartTask(new AddToCartViewTask(false, SelectProductMode.Continue));           
		}
	}
}
