/*
 * Plain data classes that Newtonsoft.Json reads and writes for the Solnovex order exchange.
 * OrderModel, with its CustomerModel and OrderItemModel children, is the shape that the import job
 * deserializes from each order.json. The request models share the same five credential fields:
 * Mac, SoftwareLicense, StoreDownloaderKey, Token and an integer StoreID. The response models
 * derive from ResponseModel, so every reply carries HasError and Exception. Constructors start
 * each collection as an empty list, so a fresh instance can be filled without a null check.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ValnoRa.DiLand.Library.Modules.Solnovex
{
	public class CustomerModel
	{
		public string ContactInformation { get; set; }
		public string CustomerID { get; set; }
		public string Email { get; set; }
		public string FirstName { get; set; }
		public string LastName { get; set; }
	}

	public class GetOrdersRequestModel
	{
		public string Mac { get; set; }
		public string SoftwareLicense { get; set; }
		public string StoreDownloaderKey { get; set; }
		public int StoreID { get; set; }
		public string Token { get; set; }
	}

	public class OrderItemModel
	{
		public OrderItemModel()
		{
			// Newtonsoft reuses this list when the JSON omits ImageURLs, so such an item adds no
			// image files during import.
			ImageURLs = new List<string>();
		}

		public string BaseProductID { get; set; }
		public string ChildProductID { get; set; }
		public List<string> ImageURLs { get; set; }
		public decimal ItemPrice { get; set; }
		public string ProductName { get; set; }
		public int Quantity { get; set; }
	}

	public class OrderModel
	{
		public OrderModel()
		{
			// An order.json without OrderItems keeps this empty list and imports as an order with
			// no lines.
			OrderItems = new List<OrderItemModel>();
		}

		public string Barcode { get; set; }
		public CustomerModel Customer { get; set; }
		public int OrderID { get; set; }
		public List<OrderItemModel> OrderItems { get; set; }
		public string Password { get; set; }
		public PaymentType PaymentType { get; set; }
		public decimal SubTotal { get; set; }
		public decimal Total { get; set; }
	}

	public class ResponseModel
	{
		public Exception Exception { get; set; }

		public bool HasError { get; set; }
	}

	public class OrdersResponseModel : ResponseModel
	{
		public OrdersResponseModel()
		{
			Orders = new List<OrderModel>();
		}

		public List<OrderModel> Orders { get; set; }

		/// <summary>
		/// Typed as string here, while the request models send StoreID as int.
		/// </summary>
		public string StoreID { get; set; }
	}

	public class OrderStatusOrderModel
	{
		/// <summary>
		/// Typed as string, unlike the integer OrderID on OrderModel.
		/// </summary>
		[JsonProperty("OrderID")]
		public string OrderID { get; set; }

		public string Reason { get; set; }

		[JsonProperty("Status")]
		public int Status { get; set; }
	}

	public class OrderStatusRequestModel
	{
		public OrderStatusRequestModel()
		{
			Orders = new List<OrderStatusOrderModel>();
		}

		public string Mac { get; set; }

		[JsonProperty("Orders")]
		public List<OrderStatusOrderModel> Orders { get; set; }
		public string SoftwareLicense { get; set; }
		public string StoreDownloaderKey { get; set; }
		public int StoreID { get; set; }
		public string Token { get; set; }
	}

	/// <summary>
	/// Adds nothing to ResponseModel; a status reply is read only for HasError and Exception.
	/// </summary>
	public class OrderStatusResponseModel : ResponseModel
	{
	}

	public class StoreCheckRequestModel
	{
		public string Mac { get; set; }
		public string SoftwareLicense { get; set; }
		public string StoreDownloaderKey { get; set; }
		public int StoreID { get; set; }
		public string Token { get; set; }
	}

	public class StoreCheckResponseModel : ResponseModel
	{
		public bool Accepted { get; set; }
		public string StoreID { get; set; }
	}

	public class StoreCheckTokenConnectionResponseModel : ResponseModel
	{
		public bool Accepted { get; set; }
	}

	public class StoreValidTokenConnectionRequestModel
	{
		public string Mac { get; set; }
		public string SoftwareLicense { get; set; }
		public string SoftwareName { get; set; }
		public string StoreDownloaderKey { get; set; }
		public int StoreID { get; set; }
		public string Token { get; set; }
	}

	public class StoreValidTokenConnectionResponseModel : ResponseModel
	{
		public bool Accepted { get; set; }
	}
}
