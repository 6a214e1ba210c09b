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
	/// The receipt-printer choice of the settings editor and the option buttons' style.
	/// </summary>
	public class ReceiptPrintersAndOptionStylesTests
	{
		static ReceiptPrintersAndOptionStylesTests()
		{
			WpfStandIn.Install();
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
