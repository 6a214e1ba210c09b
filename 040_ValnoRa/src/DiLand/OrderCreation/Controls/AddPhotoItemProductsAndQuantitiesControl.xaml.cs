/*
 * Shows one photo with its name, resolution and thumbnail, and lists all of the photo's
 * product-and-quantity entries. The entries are grouped first by output profile and then by
 * display source name, with the given product's profile first. Each entry's minus and plus repeat
 * buttons change its Quantity directly, so Confirm has nothing left to apply. On load the control
 * hides the enclosing order view's wait indicator, and on unload it turns off the large-thumbnail
 * creation that the constructor turned on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using ValnoRa.DiLand.Library.Domain;
using System.Data;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;
using System.Windows.Input;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.OrderCreation.Controls {
	/// <summary>
	/// Interaction logic for AddPhotoItemProductsAndQuantitiesControl.xaml
	/// </summary>
	public partial class AddPhotoItemProductsAndQuantitiesControl : UserControl, IConfirmable {

		/// <summary>
		/// Kept so that WhenUnloaded can switch large-thumbnail creation off for the same item.
		/// </summary>
		private readonly PhotoItem photoItem;

		public AddPhotoItemProductsAndQuantitiesControl() {
			InitializeComponent();
			this.Loaded += new RoutedEventHandler(WhenLoaded);
			this.Unloaded += new RoutedEventHandler(WhenUnloaded);
		}

		/// <summary>
		/// Chains to the parameterless constructor, so the load and unload handlers are registered
		/// before the content is built.
		/// </summary>
		public AddPhotoItemProductsAndQuantitiesControl(PhotoItem photoItem, Product prod)
			: this() {
			this.photoItem = photoItem;
			img.Width = 500;
			img.Height = 500;
			NameTextBlock.Text = photoItem.Name;
			if (photoItem.PixelWidth > 0) {
				ResolutionTextBlock.Text = (photoItem.PixelWidth + " x " + photoItem.PixelHeight);
			}
			photoItem.CreateLargeThumbnail = true;
			// Generation runs under a lock on the item itself, which serializes it with any other
			// code that locks the same object.
			lock (photoItem) {
				photoItem.GenerateLargeThumbnail();            
			}
			img.Source = photoItem.Tiny;

			// Entries are grouped by the output profile of each product's default channel, and the
			// groups are ordered by that profile's display priority.
			var q = from p in photoItem.ProductAndQuantities
					group p by p.Product.DefaultOutputProfileChannel.OutputProfile into g
					orderby g.Key.GetDisplayPriority()
					select g;

			var groups = q.ToList();
			// Profiles are matched by Oid rather than by reference, and the matching group moves
			// to the front: for groups [A, B, C] where B matches, the order becomes [B, A, C]. If
			// nothing matches, the priority order stays.
			var defaultGroup = groups.FirstOrDefault(x => x.Key.Oid == prod.DefaultOutputProfileChannel.OutputProfile.Oid);
			if (defaultGroup != null) {
				groups.Remove(defaultGroup);
				groups.Insert(0, defaultGroup);
			}

			foreach (var g in groups) {
				// Within one profile, entries are grouped again by display source name; each
				// subgroup adds a localized header TextBlock followed by one control per entry.
				var q2 =
					from p in g
					group p by p.Product.DefaultOutputProfileChannel.GetDisplaySourceNameOrOutputProfile(true) into g2
					select new { Name = g2.Key, Items = g2.ToList() };
				foreach (var v2 in q2) {
					sp.Children.Add(new TextBlock() {  Style = this.FindResource("GroupStyle") as Style, Text =  LocManager.GetString(v2.Name)  });
					foreach (var pq in v2.Items) {
						sp.Children.Add(CreateProductQuantityControl(pq));
					}
				}
			}
		}

		/// <summary>
		/// Always succeeds, because every button click has already written its quantity to the
		/// entry.
		/// </summary>
		public bool Confirm() {
			return true;
		}

		private HeaderedContentControl CreateProductQuantityControl(PhotoItemProductAndQuantity prodAndQty) {
			var hcc = new HeaderedContentControl() {
				Margin = new Thickness(3),
				Header = prodAndQty.Product.GetFullName(prodAndQty.PaperType),            
			};
			var wp = new WrapPanel();
			hcc.Content = wp;
			var quantityLabel = new Label() { Style = this.FindResource("QuantityLabelStyle") as Style };
			UpdateQuantity(quantityLabel, prodAndQty.Quantity);
			var minusButton = new RepeatButton() { Style = this.FindResource("DecrementValueRepeatButtonStyle") as Style };
			var plusButton = new RepeatButton() { Style = this.FindResource("IncrementValueRepeatButtonStyle") as Style };
			// Minus clamps at zero (0 gives Math.Max(-1, 0) = 0), while plus has no upper bound.
			minusButton.Click += (sender, e) => { prodAndQty.Quantity = Math.Max(prodAndQty.Quantity - 1, 0); UpdateQuantity(quantityLabel, prodAndQty.Quantity); };
			plusButton.Click += (sender, e) => { prodAndQty.Quantity += 1; UpdateQuantity(quantityLabel, prodAndQty.Quantity); };
			wp.Children.Add(minusButton);
			wp.Children.Add(quantityLabel);
			wp.Children.Add(plusButton);
			return hcc;
		}

		private void UpdateQuantity(Label label, int newQuantity) {
			label.Content = newQuantity.ToString();
			// Positive quantities are shown bold in one brush, and zero in normal weight in the
			// other.
			if (newQuantity > 0) {
				label.Foreground = this.FindResource("WithPositiveCorrectionValueForeground") as Brush;
				label.FontWeight = FontWeights.Bold;
			} else {
				label.Foreground = this.FindResource("WithNullCorrectionValueForeground") as Brush;
				label.FontWeight = FontWeights.Normal;
			}
		}

		private void WhenLoaded(object sender, RoutedEventArgs e) {
			// Runs once the control is in the visual tree, so the ancestor order view can be found
			// by walking up from it.
			WindowsUtils.FindAncestor<OrderCreation.Navigation.IOrderView>(this).HideWait();
		}

		private void WhenUnloaded(object sender, RoutedEventArgs e) {
			photoItem.CreateLargeThumbnail = false;
		}

	}
}
