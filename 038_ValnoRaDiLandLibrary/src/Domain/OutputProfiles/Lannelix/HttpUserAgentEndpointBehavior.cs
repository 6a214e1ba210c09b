using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Lannelix
{
	/// <summary>
	/// Sends the given User-Agent header with every request of the client it is added to.
	/// </summary>
	internal class HttpUserAgentEndpointBehavior : IEndpointBehavior, IClientMessageInspector
	{
		private readonly string userAgent;

		public HttpUserAgentEndpointBehavior(string userAgent)
		{
			this.userAgent = userAgent;
		}

		public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) { }

		public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{
			clientRuntime.ClientMessageInspectors.Add(this);
		}

		public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) { }

		public void Validate(ServiceEndpoint endpoint) { }

		public object BeforeSendRequest(ref Message request, IClientChannel channel)
		{
			object property;
			var httpRequest = request.Properties.TryGetValue(HttpRequestMessageProperty.Name, out property)
				? (HttpRequestMessageProperty)property
				: new HttpRequestMessageProperty();
			httpRequest.Headers[HttpRequestHeader.UserAgent] = userAgent;
			request.Properties[HttpRequestMessageProperty.Name] = httpRequest;
			return null;
		}

		public void AfterReceiveReply(ref Message reply, object correlationState) { }
	}
}
