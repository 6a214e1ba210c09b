using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.ProcessView;
using ValnoRa.DiLand.WindowsApp;
using Xunit;

namespace OrderCreation.Tests
{
	/// <summary>
	/// The edit view's level buttons bound to the selected photo, the receipt-printer choice of the
	/// settings editor and the option buttons' style.
	/// </summary>
	public class LevelButtonsReceiptPrintersAndOptionStylesTests
	{
		static LevelButtonsReceiptPrintersAndOptionStylesTests()
		{
			WpfStandIn.Install();
		}

		[Fact]
		public void TheLevelButtonsBackgroundsAreThePhotosAndFollowItsCommands()
		{
			Assert.NotNull(TestKiosk.Core);
			string file = Path.Combine(TestKiosk.Root, Guid.NewGuid().ToString("N") + ".jpg");
			TestKiosk.DrawPhoto(file, 64, 48);
			var photo = new FilePhotoItem(new Order(new OrderViewState().UnitOfWork), file, null);
			var changed = new List<string>();
			((INotifyPropertyChanged)photo).PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

			// What ToggleLanrenexMaticJadeLevel leaves on the photo, then its refresh of the rows.
			photo.Commands.Add(new ImageCommand(ImageEffect.LanrenexMaticJadeLevel, 1));
			photo.UpdateCorrectionValues();

			// EditPhotosCorrectionsControl binds "L", "M", "H" to these names.
			var names = new[] { 2, 3, 4 }.Select(x => "FaceCorrectionOnOffLevel" + x + "Background")
				.Concat(new[] { 0, 1, 2 }.SelectMany(x => new[] { "LanrenexMaticJadeLevel" + x + "Background", "LanrenexMaticJadeEnableSkinReductionLevel" + x + "Background" }));
			foreach (string name in names)
			{
				typeof(PhotoItem).GetProperty(name).GetValue(photo);
				Assert.Contains(name, changed);
			}
		}

		[Fact]
		public void TheReceiptPrinterChoiceOffersEveryKindTheCoreBuilds()
		{
			var view = FormatterServices.GetUninitializedObject(typeof(EditObjectPropertiesProcessView));
			var printers = ((IEnumerable<string>)typeof(EditObjectPropertiesProcessView).GetMethod("GetReceiptPrinters", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(view, null)).ToList();

			// None, the serial ESC/POS printers, the network thermal printer and the receipt server.
			var kinds = printers.Select(x => new FullReceiptPrinter(string.Empty) { ReceiptPrinter = x }.ReceiptPrinterType).ToList();
			Assert.Contains(ReceiptPrinterType.None, kinds);
			Assert.Contains(ReceiptPrinterType.SerialPort, kinds);
			Assert.Contains(ReceiptPrinterType.NetworkPrinter, kinds);
			Assert.Contains(ReceiptPrinterType.Server, kinds);
		}

		[Fact]
		public void AnOptionWithAnIconGetsTheIconStyle()
		{
			Assert.Equal("IconOptionButtonStyle", new ButtonContentContext("S_Views_IndexPrint_Yes_Title") { Icon = new System.Windows.Media.Imaging.BitmapImage() }.GetStyleName());
			Assert.Equal("TextOptionButtonStyle", new ButtonContentContext("S_Views_IndexPrint_Yes_Title").GetStyleName());
		}
	}
}
