using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace ValnoRa.DiLand.Library.ValnoRaDiLandKioskConfig
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(Namespace="http://valnora.example/", ConfigurationName="ValnoRaDiLandKioskConfig.WSSoap")]
	public interface WSSoap
	{
		[OperationContract(Action="http://valnora.example/GetConfiguration", ReplyAction="*")]
		GetConfigurationResponse GetConfiguration(GetConfigurationRequest request);
		
		[OperationContract(Action="http://valnora.example/GetDigitalSignageHttpEndpoint", ReplyAction="*")]
		GetDigitalSignageHttpEndpointResponse GetDigitalSignageHttpEndpoint(GetDigitalSignageHttpEndpointRequest request);
		
		[OperationContract(Action="http://valnora.example/IsValidUser", ReplyAction="*")]
		IsValidUserResponse IsValidUser(IsValidUserRequest request);
	}
}
