/*
 * Offers three unrelated helpers that share no state and can be called in any order. One formats
 * decimal amounts with two digits and a dot separator. One builds a SOAP order-service client with
 * fixed timeouts, very large message limits and a custom User-Agent header. One looks up the
 * drop-off point identifiers for a dealer number in an XML resource embedded in the library.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.Xml;
using System.Xml.Linq;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.SmartPhoto;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Lannelix
{
	internal static class LannelixUtils
	{
		public static string FormatDecimal(decimal value)
		{
			// A custom NumberFormatInfo makes the output ignore the current culture, so 1234.5m
			// always becomes "1234.50" and never uses a comma as the separator.
			var format = new NumberFormatInfo
			{
				NumberDecimalDigits = 2,
				NumberDecimalSeparator = "."
			};

			return value.ToString("0.00", format);
		}

		public static OrderServiceClient GetOrderServiceClient()
		{
			// The same 30-second limit applies to opening, sending, receiving and closing.
			var timeout = TimeSpan.FromSeconds(30);
			// Buffer and message sizes are raised to int.MaxValue so that large responses are not
			// rejected by the binding's default quotas, while MaxDepth stays at 32.
			int maxIntegerValue = int.MaxValue;

			var address = new EndpointAddress("http://api.smartphoto.com/v1/orderservice.svc/soap");

			var binding = new BasicHttpBinding
			{
				ReceiveTimeout = timeout,
				OpenTimeout = timeout,
				SendTimeout = timeout,
				CloseTimeout = timeout,
				MaxBufferSize = maxIntegerValue,
				MaxBufferPoolSize = maxIntegerValue,
				MaxReceivedMessageSize = maxIntegerValue,
				ReaderQuotas = new XmlDictionaryReaderQuotas
				{
					MaxDepth = 32,
					MaxStringContentLength = maxIntegerValue,
					MaxArrayLength = maxIntegerValue,
					MaxBytesPerRead = maxIntegerValue,
					MaxNameTableCharCount = maxIntegerValue
				}
			};

			var client = new OrderServiceClient(binding, address);
			var assemblyInfo = new AssemblyInformation(Assembly.GetExecutingAssembly());
			// The User-Agent header carries the informational version of this assembly, read
			// through AssemblyInformation.
			var userAgent = "DalvoVik " + assemblyInfo.InformationalVersion;
			client.Endpoint.Behaviors.Add(new HttpUserAgentEndpointBehavior(userAgent));
			return client;
		}

		public static bool TryGetDropOffIDByDealerNumber(string dealerNumber, out string dropOffPointID, out string dropOffPointPartnerID)
		{
			// The embedded Dealers.xml is reopened and parsed on every call, so a lookup costs a
			// full document load.
			Stream dealersStream = System.Windows.Application.GetResourceStream(new Uri("/ValnoRa.DiLand.Library;component/Domain/OutputProfiles/Lannelix/Dealers.xml", UriKind.Relative)).Stream;
			XDocument xdoc = XDocument.Load(dealersStream);
			// Every descendant element is searched regardless of depth, and every one of them is
			// expected to carry a DealerNumber attribute. The comparison is exact and
			// case-sensitive, and the first match wins.
			var dealerData = xdoc.Root.Descendants().FirstOrDefault(x => x.Attribute("DealerNumber").Value.Equals(dealerNumber));

			if(dealerData != null)
			{
				dropOffPointID = dealerData.Attribute("DropOffPointID").Value;
				dropOffPointPartnerID = dealerData.Attribute("DropOffPointPartnerID").Value;
				return true;
			}

			// On a miss, both out values are null and the method returns false.
			dropOffPointID = null;
			dropOffPointPartnerID = null;
			return false;
		}
	}
}
