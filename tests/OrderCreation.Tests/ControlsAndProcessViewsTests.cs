using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Domain.Products;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// What the controls and process views compute below their WPF screens: the order
	/// number scanned in the search box, the prices the price list controls paste, the tags
	/// the event tags control creates, and the rules and conversions of the properties editor.
	/// </summary>
	public class ControlsAndProcessViewsTests
	{
		static ControlsAndProcessViewsTests()
		{
			WpfStandIn.Install();
		}

		/// <summary>SearchTextControl: the number scanned releases that pending order to the order processor, and only it.</summary>
		[Fact]
		public void ScannedOrderNumberReleasesThePendingOrder()
		{
			TestKiosk.Core.ToString();
			int pending, draft;
			using (var uow = new UnitOfWork())
			{
				pending = new Order(uow) { Number = DomainHelper.GenerateNewOrderNumber(), Status = OrderStatus.Pending }.Number;
				uow.CommitChanges();
				draft = new Order(uow) { Number = DomainHelper.GenerateNewOrderNumber(), Status = OrderStatus.Draft }.Number;
				uow.CommitChanges();
			}

			DomainHelper.ProcessOrderByNumber(pending);
			DomainHelper.ProcessOrderByNumber(draft);
			DomainHelper.ProcessOrderByNumber(-1);

			using (var session = new Session())
			{
				Assert.Equal(OrderStatus.Completed, new XPCollection<Order>(session).Single(x => x.Number == pending).Status);
				Assert.Equal(OrderStatus.Draft, new XPCollection<Order>(session).Single(x => x.Number == draft).Status);
			}
		}

		/// <summary>
		/// ProductPricesLineControl pastes the prices of one product line onto another, shipping
		/// method prices included, replacing what it had.
		/// </summary>
		[Fact]
		public void PriceListPastesPrices()
		{
			TestKiosk.Core.ToString();
			using (var uow = new UnitOfWork())
			{
				var priceList = Settings.GetSettings(uow).DefaultPriceList;
				var source = new PrintProduct(uow) { Name = "10x15" };
				var target = new PrintProduct(uow) { Name = "13x18" };
				var shipping = new ShippingMethod(uow) { Name = "Courier" };
				source.SetPrice(priceList, 0.5m, 1m, PhotoSource.EndUserPhotos, false);
				target.SetPrice(priceList, 0.9m, 0m, PhotoSource.EndUserPhotos, false);
				new ShippingMethodPrice(uow) { Product = source, ShippingMethod = shipping, FromQuantity = 1, Price = 6m };
				new ShippingMethodPrice(uow) { Product = target, ShippingMethod = shipping, FromQuantity = 1, Price = 9m };
				uow.CommitChanges();

				source.GetVisibility(priceList, PhotoSource.EndUserPhotos).CopyPrices(target.GetVisibility(priceList, PhotoSource.EndUserPhotos));
				target.CopyShippingMethodPricesFrom(source);
				uow.CommitChanges();

				Assert.Equal(0.5m, target.GetPrice(priceList, PhotoSource.EndUserPhotos).Price);
				Assert.Equal(new[] { 6m }, target.ShippingMethodPrices.Select(x => x.Price));
				Assert.Equal(new[] { 6m }, source.ShippingMethodPrices.Select(x => x.Price));
			}
		}

		/// <summary>EditPhotosEventTagsControl: the tags typed (comma separated) go to the event's default family, made once.</summary>
		[Fact]
		public void TypedTagsGoToTheEventsDefaultFamily()
		{
			TestKiosk.Core.ToString();
			using (var uow = new UnitOfWork())
			{
				var race = new Event(uow) { Name = "Race" };
				var family = race.GetDefaultTagFamily();
				DomainHelper.CreateNewTags(uow, family.TagPresentationCategory, "Start,Finish".Split(','));
				uow.CommitChanges();

				Assert.Same(family, race.GetDefaultTagFamily());
				Assert.Single(race.TagFamilies);
				Assert.Equal(new[] { "Finish", "Start" }, race.GetDefaultTagFamily().GetAllTags(true).Select(x => x.Name));
			}
		}

		/// <summary>
		/// The properties editor: a password confirmed with another text is refused, the shutdown
		/// time is HH:MM or HH.MM up to 23:59, and the buttons show a chosen value by its name and an
		/// enum by its translated text.
		/// </summary>
		[Fact]
		public void PropertiesEditorValidatesAndShowsValues()
		{
			Assert.Equal(new[] { "S_Config_Settings_PasswordNotConfirmed" }, new PasswordWithConfirmation { Password = "1234", ConfirmedPassword = "1243" }.Validate());
			Assert.Empty(new PasswordWithConfirmation { Password = "1234", ConfirmedPassword = "1234" }.Validate());

			var view = FormatterServices.GetUninitializedObject(typeof(EditObjectPropertiesProcessView));
			var isShutdownTimeValid = typeof(EditObjectPropertiesProcessView).GetMethod("IsShutdownTimeValid", BindingFlags.Instance | BindingFlags.NonPublic);
			Assert.Equal(new[] { true, true, true, false, false, false },
				new[] { "", "23:59", "07.30", "24:00", "7:30", "12:60" }.Select(x => (bool)isShutdownTimeValid.Invoke(view, new object[] { x })));

			var printers = new MyNameValueConverter<string>(new[] { new NameValue<string, string>("DS620 (6x4)", "123") });
			Assert.Equal("DS620 (6x4)", printers.Convert("123", typeof(object), null, null));
			Assert.Equal("999", printers.Convert("999", typeof(object), null, null));
			Assert.Equal(Lang.LocManager.GetString("S_Texts_Glossy"), new MyEnumConverter().Convert(ProductPaperType.Glossy, typeof(object), null, null));
		}
	}
}
