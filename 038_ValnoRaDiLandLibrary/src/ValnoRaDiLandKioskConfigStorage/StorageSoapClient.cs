// The message contracts and the client of the kiosk configuration service, in the form the
// service model generates them from the service's description.
using System;
using System.CodeDom.Compiler;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace ValnoRa.DiLand.Library.ValnoRaDiLandKioskConfigStorage
{
	[DataContract(Namespace="http://valnora.example/")]
	public class Configuration
	{
		[DataMember]
		public DateTime Date { get; set; }

		[DataMember]
		public ConfigurationFile[] Files { get; set; }
	}

	[DataContract(Namespace="http://valnora.example/")]
	public class ConfigurationFile
	{
		[DataMember]
		public string Directory { get; set; }

		[DataMember]
		public string FileName { get; set; }

		[DataMember]
		public string Hash { get; set; }

		[DataMember]
		public string HttpEndpoint { get; set; }
	}

	[MessageContract(WrapperName="BeginConfiguration", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class BeginConfigurationRequest
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public string command;

		public BeginConfigurationRequest()
		{
		}

		public BeginConfigurationRequest(string command)
		{
			this.command = command;
		}
	}

	[MessageContract(WrapperName="BeginConfigurationResponse", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class BeginConfigurationResponse
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public int? BeginConfigurationResult;

		public BeginConfigurationResponse()
		{
		}

		public BeginConfigurationResponse(int? BeginConfigurationResult)
		{
			this.BeginConfigurationResult = BeginConfigurationResult;
		}
	}

	[MessageContract(WrapperName="ListConfigurations", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class ListConfigurationsRequest
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public string customerKey;

		public ListConfigurationsRequest()
		{
		}

		public ListConfigurationsRequest(string customerKey)
		{
			this.customerKey = customerKey;
		}
	}

	[MessageContract(WrapperName="ListConfigurationsResponse", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class ListConfigurationsResponse
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public string[] ListConfigurationsResult;

		public ListConfigurationsResponse()
		{
		}

		public ListConfigurationsResponse(string[] ListConfigurationsResult)
		{
			this.ListConfigurationsResult = ListConfigurationsResult;
		}
	}

	[MessageContract(WrapperName="FileExists", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class FileExistsRequest
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public string hash;

		public FileExistsRequest()
		{
		}

		public FileExistsRequest(string hash)
		{
			this.hash = hash;
		}
	}

	[MessageContract(WrapperName="FileExistsResponse", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class FileExistsResponse
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public bool FileExistsResult;

		public FileExistsResponse()
		{
		}

		public FileExistsResponse(bool FileExistsResult)
		{
			this.FileExistsResult = FileExistsResult;
		}
	}

	[MessageContract(WrapperName="GetFileByHash", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class GetFileByHashRequest
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public string hash;

		public GetFileByHashRequest()
		{
		}

		public GetFileByHashRequest(string hash)
		{
			this.hash = hash;
		}
	}

	[MessageContract(WrapperName="GetFileByHashResponse", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class GetFileByHashResponse
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public byte[] GetFileByHashResult;

		public GetFileByHashResponse()
		{
		}

		public GetFileByHashResponse(byte[] GetFileByHashResult)
		{
			this.GetFileByHashResult = GetFileByHashResult;
		}
	}

	[MessageContract(WrapperName="GetLastConfiguration", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class GetLastConfigurationRequest
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public string configurationName;

		public GetLastConfigurationRequest()
		{
		}

		public GetLastConfigurationRequest(string configurationName)
		{
			this.configurationName = configurationName;
		}
	}

	[MessageContract(WrapperName="GetLastConfigurationResponse", WrapperNamespace="http://valnora.example/", IsWrapped=true)]
	public class GetLastConfigurationResponse
	{
		[MessageBodyMember(Namespace="http://valnora.example/", Order=0)]
		public Configuration GetLastConfigurationResult;

		public GetLastConfigurationResponse()
		{
		}

		public GetLastConfigurationResponse(Configuration GetLastConfigurationResult)
		{
			this.GetLastConfigurationResult = GetLastConfigurationResult;
		}
	}

	[GeneratedCode("System.ServiceModel", "4.0.0.0")]
	public class StorageSoapClient : ClientBase<StorageSoap>, StorageSoap
	{
		public StorageSoapClient(Binding binding, EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
		}

		public void CommitConfiguration(int sessionId)
		{
			Channel.CommitConfiguration(sessionId);
		}

		BeginConfigurationResponse StorageSoap.BeginConfiguration(BeginConfigurationRequest request)
		{
			return Channel.BeginConfiguration(request);
		}

		public int? BeginConfiguration(string command)
		{
			return ((StorageSoap)this).BeginConfiguration(new BeginConfigurationRequest(command)).BeginConfigurationResult;
		}

		ListConfigurationsResponse StorageSoap.ListConfigurations(ListConfigurationsRequest request)
		{
			return Channel.ListConfigurations(request);
		}

		public string[] ListConfigurations(string customerKey)
		{
			return ((StorageSoap)this).ListConfigurations(new ListConfigurationsRequest(customerKey)).ListConfigurationsResult;
		}

		FileExistsResponse StorageSoap.FileExists(FileExistsRequest request)
		{
			return Channel.FileExists(request);
		}

		public bool FileExists(string hash)
		{
			return ((StorageSoap)this).FileExists(new FileExistsRequest(hash)).FileExistsResult;
		}

		GetFileByHashResponse StorageSoap.GetFileByHash(GetFileByHashRequest request)
		{
			return Channel.GetFileByHash(request);
		}

		public byte[] GetFileByHash(string hash)
		{
			return ((StorageSoap)this).GetFileByHash(new GetFileByHashRequest(hash)).GetFileByHashResult;
		}

		GetLastConfigurationResponse StorageSoap.GetLastConfiguration(GetLastConfigurationRequest request)
		{
			return Channel.GetLastConfiguration(request);
		}

		public Configuration GetLastConfiguration(string configurationName)
		{
			return ((StorageSoap)this).GetLastConfiguration(new GetLastConfigurationRequest(configurationName)).GetLastConfigurationResult;
		}
	}
}
