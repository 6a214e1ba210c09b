using System;
using System.CodeDom.Compiler;
using System.ServiceModel;


namespace ValnoRa.DiLand.Library.ValnoRaDiLandKioskConfigStorage
{
	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	[ServiceContract(Namespace="http://valnora.example/", ConfigurationName="ValnoRaDiLandKioskConfigStorage.StorageSoap")]
	public interface StorageSoap
	{
		[OperationContract(Action="http://valnora.example/BeginConfiguration", ReplyAction="*")]
		BeginConfigurationResponse BeginConfiguration(BeginConfigurationRequest request);
		
		[OperationContract(Action="http://valnora.example/CommitConfiguration", ReplyAction="*")]
		void CommitConfiguration(int sessionId);
		
		[OperationContract(Action="http://valnora.example/ListConfigurations", ReplyAction="*")]
		ListConfigurationsResponse ListConfigurations(ListConfigurationsRequest request);
		
		[OperationContract(Action="http://valnora.example/FileExists", ReplyAction="*")]
		FileExistsResponse FileExists(FileExistsRequest request);
		
		[OperationContract(Action="http://valnora.example/GetFileByHash", ReplyAction="*")]
		GetFileByHashResponse GetFileByHash(GetFileByHashRequest request);
		
		[OperationContract(Action="http://valnora.example/GetLastConfiguration", ReplyAction="*")]
		GetLastConfigurationResponse GetLastConfiguration(GetLastConfigurationRequest request);
	}
}
