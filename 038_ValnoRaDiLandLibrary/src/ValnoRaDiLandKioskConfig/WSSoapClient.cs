// The message contracts and the client of the kiosk configuration service, in the form the
// service model generates them from the service's description.
using System;
using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ValnoRa.DiLand.Library.ValnoRaDiLandKioskConfig
{
	[MessageContract(WrapperName="GetConfiguration", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class GetConfigurationRequest
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public string applicationId;

		[MessageBodyMember(Namespace="http://valnora.example/", Order=1)]
		public string customerKey;

		[MessageBodyMember(Namespace="http://valnora.example/", Order=2)]
		public string groupKey;

		public GetConfigurationRequest()
		{
		}

		public GetConfigurationRequest(string applicationId, string customerKey, string groupKey)
		{
			this.applicationId = applicationId;
			this.customerKey = customerKey;
			this.groupKey = groupKey;
		}
	}

	[MessageContract(WrapperName="GetConfigurationResponse", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class GetConfigurationResponse
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public string GetConfigurationResult;

		public GetConfigurationResponse()
		{
		}

		public GetConfigurationResponse(string GetConfigurationResult)
		{
			this.GetConfigurationResult = GetConfigurationResult;
		}
	}

	[MessageContract(WrapperName="GetDigitalSignageHttpEndpoint", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class GetDigitalSignageHttpEndpointRequest
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public string applicationId;

		[MessageBodyMember(Namespace="http://valnora.example/", Order=1)]
		public string customerKey;

		[MessageBodyMember(Namespace="http://valnora.example/", Order=2)]
		public string groupKey;

		[MessageBodyMember(Namespace="http://valnora.example/", Order=3)]
		public string hash;

		public GetDigitalSignageHttpEndpointRequest()
		{
		}

		public GetDigitalSignageHttpEndpointRequest(string applicationId, string customerKey, string groupKey, string hash)
		{
			this.applicationId = applicationId;
			this.customerKey = customerKey;
			this.groupKey = groupKey;
			this.hash = hash;
		}
	}

	[MessageContract(WrapperName="GetDigitalSignageHttpEndpointResponse", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class GetDigitalSignageHttpEndpointResponse
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public string GetDigitalSignageHttpEndpointResult;

		public GetDigitalSignageHttpEndpointResponse()
		{
		}

		public GetDigitalSignageHttpEndpointResponse(string GetDigitalSignageHttpEndpointResult)
		{
			this.GetDigitalSignageHttpEndpointResult = GetDigitalSignageHttpEndpointResult;
		}
	}

	[MessageContract(WrapperName="IsValidUser", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class IsValidUserRequest
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public string props;

		public IsValidUserRequest()
		{
		}

		public IsValidUserRequest(string props)
		{
			this.props = props;
		}
	}

	[MessageContract(WrapperName="IsValidUserResponse", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class IsValidUserResponse
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public bool IsValidUserResult;

		public IsValidUserResponse()
		{
		}

		public IsValidUserResponse(bool IsValidUserResult)
		{
			this.IsValidUserResult = IsValidUserResult;
		}
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	public class WSSoapClient : ClientBase<WSSoap>, WSSoap
	{
		public WSSoapClient(Binding binding, EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		GetConfigurationResponse WSSoap.GetConfiguration(GetConfigurationRequest request)
		{
			return Channel.GetConfiguration(request);
		}

		public string GetConfiguration(string applicationId, string customerKey, string groupKey)
		{
			return ((WSSoap)this).GetConfiguration(new GetConfigurationRequest(applicationId, customerKey, groupKey)).GetConfigurationResult;
		}

		GetDigitalSignageHttpEndpointResponse WSSoap.GetDigitalSignageHttpEndpoint(GetDigitalSignageHttpEndpointRequest request)
		{
			return Channel.GetDigitalSignageHttpEndpoint(request);
		}

		public string GetDigitalSignageHttpEndpoint(string applicationId, string customerKey, string groupKey, string hash)
		{
			return ((WSSoap)this).GetDigitalSignageHttpEndpoint(new GetDigitalSignageHttpEndpointRequest(applicationId, customerKey, groupKey, hash)).GetDigitalSignageHttpEndpointResult;
		}

		IsValidUserResponse WSSoap.IsValidUser(IsValidUserRequest request)
		{
			return Channel.IsValidUser(request);
		}

		public bool IsValidUser(string props)
		{
			return ((WSSoap)this).IsValidUser(new IsValidUserRequest(props)).IsValidUserResult;
		}
	}
}
