/*
 * Keeps one persisted envelope of an order through XPO's property store, with its aggregated order
 * lines, its parent Order and its OutputProfile. Price, FixFee, ShippingCost and VatAmount are
 * totals that UpdatePrice rebuilds from the lines, and OnSaving calls it on every save of an
 * envelope that is not deleted. The envelope's data also feeds a WPF separator sheet, a
 * TransferOrder copy, and receipt XML. That XML is built by ToReceiptElement, and
 * ToFakeOrderReceiptElement wraps it in an Order element together with the VAT breakdown from
 * GetVatRateLines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.Collections;
using System.Xml.Linq;
using ValnoRa.DiLand.Interfaces;
using ValnoRa.ZenmeNix.Flexy;

namespace ValnoRa.DiLand.Library.Domain
{
	public class OrderEnvelope : DomainObject
	{
		#region Constructors
		/// <summary>
		/// The object is bound to the given XPO session; default values are set in
		/// AfterConstruction, which XPO runs for newly created objects and not for loaded ones.
		/// </summary>
		public OrderEnvelope(Session session)
        : base(session)
		{
		}
		#endregion
		#region Properties

		#region DeliveryDate
		public DateTime DeliveryDate
		{
			get { return GetPropertyValue<DateTime>("DeliveryDate"); }
			set { SetPropertyValue<DateTime>("DeliveryDate", value); }
		}
		#endregion
		#region FixFee
		public Decimal FixFee
		{
			get { return GetPropertyValue<Decimal>("FixFee"); }
			set { SetPropertyValue<Decimal>("FixFee", value); }
		}
		#endregion
		#region IncludeServiceFee
		public bool IncludeServiceFee
		{
			get { return GetPropertyValue<bool>("IncludeServiceFee"); }
			set { SetPropertyValue<bool>("IncludeServiceFee", value); }
		}
		#endregion
		#region Number
		/// <summary>
		/// Indexed asks XPO to create a database index on the Number column.
		/// </summary>
		[Indexed]
		public string Number
		{
			get { return GetPropertyValue<string>("Number"); }
			set { SetPropertyValue<string>("Number", value); }
		}
		#endregion
		#region Order
		[Association]
		public Order Order
		{
			get { return GetPropertyValue<Order>("Order"); }
			set { SetPropertyValue<Order>("Order", value); }
		}
		#endregion
		#region OrderLinesInThisEnvelope
		/// <summary>
		/// Aggregated makes XPO delete the envelope's order lines together with the envelope.
		/// </summary>
		[Aggregated]
		[Association]
		public XPCollection<OrderLine> OrderLinesInThisEnvelope
		{
			get { return GetCollection<OrderLine>("OrderLinesInThisEnvelope"); }
		}
		#endregion
		#region OutputProfile
		[Association]
		public OutputProfile OutputProfile
		{
			get { return GetPropertyValue<OutputProfile>("OutputProfile"); }
			set { SetPropertyValue<OutputProfile>("OutputProfile", value); }
		}
		#endregion
		#region Position
		public int Position
		{
			get { return GetPropertyValue<int>("Position"); }
			set { SetPropertyValue<int>("Position", value); }
		}
		#endregion
		#region Price
		public decimal Price
		{
			get { return GetPropertyValue<decimal>("Price"); }
			set { SetPropertyValue<decimal>("Price", value); }
		}
		#endregion

        #region PriceWithoutVat
        public decimal PriceWithoutVat
        {
            // Derived, not persisted, and only consistent after UpdatePrice has set both values;
            // e.g. Price 12.20 and VatAmount 2.20 give 10.00.
            get { return Price - VatAmount; }
        }
        #endregion

		#region ProcessError
		/// <summary>
		/// Size(-1) maps the error text to an unlimited-length column.
		/// </summary>
		[Size(-1)]
		public string ProcessError
		{
			get { return GetPropertyValue<string>("ProcessError"); }
			set { SetPropertyValue<string>("ProcessError", value); }
		}
		#endregion
		#region Products
		public string Products
		{
			// Product names of all lines are sorted alphabetically and joined with ", ", keeping
			// duplicates; e.g. lines for "Prints" and "Album" give "Album, Prints". Every line
			// needs a Product.
			get { return StringUtils.Concat(OrderLinesInThisEnvelope.Select(x => x.Product.Name).OrderBy(x => x).Cast<string>(), ", "); }
		}
		#endregion
		#region ShippingCost
		public decimal ShippingCost
		{
			get { return GetPropertyValue<Decimal>("ShippingCost"); }
			set { SetPropertyValue<Decimal>("ShippingCost", value); }
		}
		#endregion
        
		#region Status
		public OrderEnvelopeStatus Status
		{
			get { return GetPropertyValue<OrderEnvelopeStatus>("Status"); }
			set { SetPropertyValue<OrderEnvelopeStatus>("Status", value); }
		}
		#endregion

		#region StatusName
		public string StatusName
		{
			get { return EnumUtils.GetStringValue(Status); }
		}
		#endregion

		#region VatAmount
		public decimal VatAmount
		{
			get { return GetPropertyValue<decimal>("VatAmount"); }
			set { SetPropertyValue<decimal>("VatAmount", value); }
		}
		#endregion

		#endregion

		#region Methods

		#region AfterConstruction
		public override void AfterConstruction()
		{
			base.AfterConstruction();

			// New envelopes start as Created and without the service fee; UpdatePrice and
			// ToReceiptElement only add the fee once this flag is set.
			Status = OrderEnvelopeStatus.Created;
			IncludeServiceFee = false;
		}
		#endregion 

		#region ClearCache
        public void ClearCache()
        {
            // Delegates to each line so that every cached line value is dropped.
            foreach (OrderLine o in OrderLinesInThisEnvelope)
            {
                o.ClearCache();
            }
        }
		#endregion 

		#region CountTotalPages
		public int CountTotalPages()
		{
			// Adds the Quantity of every page of every line; an envelope without lines gives 0.
			return OrderLinesInThisEnvelope.Sum(x => x.Pages.Sum(y => y.Quantity));
		}
		#endregion 
        
		#region CreateSeparatorElement
		/// <summary>
		/// Builds a white padded panel of 18-point text lines describing the envelope for printing
		/// between outputs. It reads Order, so the envelope must have one. Package and print counts
		/// only appear when the order is split into more than one pack.
		/// </summary>
		public FrameworkElement CreateSeparatorElement(int prints, int packNumber, int totalPacks)
		{
			OrderEnvelope oe = this;
			
			var gcParent = new Border
			{
				Background = Brushes.White,
				Padding = new Thickness(25)
			};

			var sp = new StackPanel();
			gcParent.Child = sp;

			const int fontSize = 18;

			sp.Children.Add(new TextBlock()
			{
				
				Text = String.Format("Order: {0}", oe.Order.DisplayedNumber),
				FontSize = fontSize
				
			});

			// The external order number line is skipped when that number has no content.
			if (oe.Order.ExternalOrderNumber.HasContent())
				sp.Children.Add(new TextBlock()
				{
					Text = String.Format("External Order Number: {0}", oe.Order.ExternalOrderNumber),
					FontSize = fontSize
				});

			sp.Children.Add(new TextBlock()
			{				
				Text = String.Format("Date/Time: {0}", oe.Order.Date.ToString()),
				FontSize = fontSize
			});
			sp.Children.Add(new TextBlock()
			{				
				Text = String.Format("Envelope: {0}", oe.Number),
				FontSize = fontSize
			});
			sp.Children.Add(new TextBlock()
			{				
				Text = String.Format("Name: {0}", oe.Order.EndUserName),
				FontSize = fontSize
			});
			// The {0:C} format shows the order total in the current culture's currency format.
			sp.Children.Add(new TextBlock()
			{				
				Text = String.Format("Total: {0:C}", oe.Order.Price),
				FontSize = fontSize
			});

			if (oe.Order.OrderSeparatorDescription.HasContent())
				sp.Children.Add(new TextBlock()
				{
					
					Text = String.Format("Description: {0}", oe.Order.OrderSeparatorDescription),
					FontSize = fontSize
					
				});
			
			foreach (var p in oe.OrderLinesInThisEnvelope)
			{
				// An empty TextBlock acts as a blank spacer line before each product block.
				sp.Children.Add(new TextBlock()
				{
                    Text = String.Empty,
                    FontSize = fontSize
				});
				sp.Children.Add(new TextBlock()
				{
					Text = String.Format("Product: {0}", p.Product.Name),
					FontSize = fontSize
				});
				sp.Children.Add(new TextBlock()
				{					
					Text = String.Format("Q.ty: {0}", p.CountTotalPrints()),
					FontSize = fontSize
				});
			}

			// For example totalPacks 3 and packNumber 2 add "Package: 2 / 3" followed by the
			// prints count.
			if (totalPacks > 1)
			{
				sp.Children.Add(new TextBlock()
				{
                    Text = String.Empty,
                    FontSize = fontSize
				});
				sp.Children.Add(new TextBlock() 
				{ 
					Text = String.Format("Package: {0} / {1}", packNumber, totalPacks),
					FontSize = fontSize
				});
				sp.Children.Add(new TextBlock()
				{
					Text = String.Format("Prints: {0}", prints),
					FontSize = fontSize
				});
			}

			return gcParent;
		}
		#endregion 

		#region CreateTransferOrder
		public TransferOrder CreateTransferOrder(Session session)
		{
			// The TransferOrder lives in the passed session, so the OutputProfile is fetched again
			// by Oid in that session rather than reusing this envelope's object. Products is cut
			// with StringUtils.Left to 90.
			var to = new TransferOrder(session)
			{
				Status = TransferOrderStatus.Creating,
				TransferredDate = DateTime.MinValue,
				OutputProfile = session.GetObjectByKey<OutputProfile>(OutputProfile.Oid),
				EndUserName = Order.EndUserName,
				Number = Number,
				Price = Price,
				Products = StringUtils.Left(Products,90)
			};

			return to;
		}
		#endregion 

		#region GetBarcodeConfirmation
		public string GetBarcodeConfirmation()
		{
			
			// Needs a non-null OutputProfile; the envelope number is the barcode text only when
			// the profile asks for it, otherwise an empty string.
			if (!OutputProfile.PrintConfirmationBarcodeOnReceipt)
				return string.Empty;
            
			return Number;
			
		}
		#endregion 

		#region GetSortedOrderLines
		public IEnumerable<OrderLine> GetSortedOrderLines()
		{
			// Sorted ascending by Position and evaluated lazily on enumeration.
			return OrderLinesInThisEnvelope.OrderBy(x => x.Position);
		}
		#endregion 

		#region GetVatRateLines
		public Dictionary<Decimal, Decimal> GetVatRateLines()
		{
			// Starts at zero here, so the amount added to the settings rate below is CalcVatAmount
			// applied to zero at that rate.
			var totalVatDueNotRoundedUp = new Decimal(0);
			var orderVat = Settings.GetSettings(null).VatRate;

			// Lines are grouped by VatRate and their VatAmount summed; e.g. lines with rate 22 and
			// VAT 2.20 and 1.10 plus one with rate 10 and VAT 0.50 give {22: 3.30, 10: 0.50}.
			var vatLines = OrderLinesInThisEnvelope.GroupBy(p => p.VatRate, p => p, (key, g) => new { VatRate = key, VatAmount = g.Sum(x => x.VatAmount) }).ToList();

			var ret = vatLines.ToDictionary(x => x.VatRate, x => x.VatAmount);

			// The VAT rate from the settings is always present as a key, with 0 when no line uses
			// it.
			if (!ret.ContainsKey(orderVat))
				ret.Add(orderVat, 0);

			ret[orderVat] += ValnoRa.Base.Utils.CommonUtils.CalcVatAmount(totalVatDueNotRoundedUp, orderVat);

			return ret;
		}
		#endregion 
        
		#region HasReceiptLines
		public bool HasReceiptLines()
        {
            return OrderLinesInThisEnvelope.Any(x => x.IsReceiptLine);
        }
		#endregion 

		#region ToFakeOrderReceiptElement
		/// <summary>
		/// Just to print fake receipts
		/// This eliminates the risk of resorting to the real database
		/// is all this is done on the client
		/// </summary>
		/// <returns></returns>
		public string ToFakeOrderReceiptElement(string language)
		{
			var o = Order;
            
			// Each dictionary entry becomes a VatRate element carrying the rate and its summed
			// amount.
			var vatLinez = from vat in GetVatRateLines()
						   select new XElement("VatRate", new XAttribute("VatRate", vat.Key), new XAttribute("VatAmount", vat.Value));

			var evz = new List<XElement>();
			// The Envelopes element holds only this envelope's receipt element.
			evz.Add(ToReceiptElement(language));
			
			// OrDefault supplies fallbacks for Order strings and for the shipping method, where
			// Code falls back to Name. OriginalPrice repeats Price. HomePaymentMethod None is
			// written as an empty string.
			var x = new XElement("Order",
					new XAttribute("DailyNumber", Order.DailyNumber.OrDefault("")),
					new XAttribute("Number", Number),
					new XAttribute("Date", Order.Date),
					new XAttribute("EndUserName",Order.EndUserName.OrDefault("")),
					new XAttribute("EndUserPhone", Order.EndUserPhone.OrDefault("")),
					new XAttribute("EndUserEmail", Order.EndUserEmail.OrDefault("")),
					new XAttribute("EndUserCard", Order.EndUserCard.OrDefault("")),
					new XAttribute("EndUserRoomNumber", Order.EndUserRoomNumber.OrDefault("")),
					new XAttribute("VatAmount", VatAmount),
					new XAttribute("PriceWithoutVat", PriceWithoutVat),
					new XAttribute("Price", Price),
					new XAttribute("Notes", Order.Notes.OrDefault("")),
					new XAttribute("OriginalPrice", Price),
					new XAttribute("FixFee", FixFee),
					new XAttribute("HomeShippingMethod", o.HomeShippingMethod != null ? o.HomeShippingMethod.Code.OrDefault(o.HomeShippingMethod.Name) : string.Empty),
					new XAttribute("HomePaymentMethod", o.HomePaymentMethod != HomePaymentMethod.None ? o.HomePaymentMethod.ToString() : string.Empty),
					new XAttribute("Address", Order.AddressElement.OrDefault("")),
					new XAttribute("ShopCode", Order.ShopCode.OrDefault("")),
					new XElement("VatRates", vatLinez.ToArray()),
					new XElement("Envelopes", evz.ToArray()));

			return x.ToString();
		}
		#endregion 

		#region ToReceiptElement
		/// <summary>
        /// Creates the XML element according to the schema
        /// </summary>
        /// <returns></returns>
        public XElement ToReceiptElement(string language)
        {
            // The Lines element is placed in the root before it is filled; items added to it
            // afterwards still show up in the returned Envelope.
            var lines = new XElement("Lines");

            var root = new XElement("Envelope",
                new XAttribute("Number", Number),
                new XAttribute("BarcodeConfirmation", GetBarcodeConfirmation()),
                lines);

            string opName = string.Empty;
            string opType = string.Empty;
            int outputProfileKey = 0;
            
            // Only lines flagged as receipt lines add elements, and the output profile attributes
            // come from the first such line that has an OutputProfileChannel.
            foreach (var l in OrderLinesInThisEnvelope)
            {
                if (l.IsReceiptLine)
                {
                    lines.Add(l.ToReceiptElements(language).ToArray());

                    if (string.IsNullOrEmpty(opName) && l.OutputProfileChannel != null)
                    {
                        opName = l.OutputProfileChannel.OutputProfile.Name;
                        // The type name has "OutputProfile" removed, so a class name ending in
                        // that word yields just its prefix.
                        opType = l.OutputProfileChannel.OutputProfile.GetType().Name.Replace("OutputProfile",string.Empty);
                        outputProfileKey = l.OutputProfileChannel.OutputProfile.Oid;
                    }
                }
            }
            
            if (!string.IsNullOrEmpty(opName))
            {
                root.Add(new XAttribute("OutputProfile", opName));
                root.Add(new XAttribute("OutputProfileType", opType));
            }

            // OutputProfileKey is written in every case and stays 0 when no receipt line had a
            // channel.
            root.Add(new XAttribute("OutputProfileKey", outputProfileKey));

			if (IncludeServiceFee)
			{
				var serviceFee = Order.GetServiceFee();

				// The extra S_Service line is emitted only for a positive fee, as quantity 1 with
				// unit price equal to price.
				if (serviceFee > 0)
					lines.Add(new XElement("Line", 
								new XAttribute("Product", "S_Service"), 
								new XAttribute("Quantity", 1),
								new XAttribute("IsServiceFee", 1), 
								new XAttribute("UnitPrice", serviceFee),
								new XAttribute("Price", serviceFee)));
			}
            
            return root;
        }
		#endregion

		#region UpdatePrice
		/// <summary>
		/// All totals are reset and rebuilt, so calling it repeatedly does not accumulate.
		/// </summary>
		public void UpdatePrice()
		{
			Price = 0;
			FixFee = 0;
			ShippingCost = 0;

			Decimal vatAmount = 0;

			// Each line's UpdatePrice runs before its values are summed, so the envelope always
			// adds freshly computed line totals.
			foreach (var l in OrderLinesInThisEnvelope)
			{
				l.UpdatePrice();
				Price += l.Price;
				FixFee += l.FixFee;
				vatAmount += l.VatAmount;
				ShippingCost += l.ShippingCost;
			}

			// The service fee is added to both Price and FixFee but not to VatAmount; e.g. line
			// prices 10 and 5 with a fee of 2 give Price 17.
			if (IncludeServiceFee)
			{
				var serviceFee = Order.GetServiceFee();

				Price += serviceFee;
				FixFee += serviceFee;
			}

			// VAT is summed into a local and assigned once at the end.
			VatAmount = vatAmount;
		}
		#endregion

		protected override void OnSaving()
		{
			base.OnSaving();

			// Deleted envelopes are saved without recomputing, because their lines may already be
			// going away with them.
			if (!IsDeleted)
				UpdatePrice();
		}
        
		#endregion
	}
}
