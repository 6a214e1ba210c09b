// Stand-in for the Wireless Communication Library's Bluetooth part (a Windows device API): the
// members the callers use. There is no Bluetooth radio here, so Open and GetClassicRadio fail
// with an error code, no event is raised and no client ever connects.
using System;
using System.IO;
using wclCommunication;

namespace wclBluetooth
{
	public delegate void wclBluetoothPinRequestEvent(object sender, wclBluetoothRadio radio, long address, out string pin);

	public delegate void wclRfCommServerGetSdpAttributesEvent(object sender, out ushort[] protocols, out wclBluetoothSdpProfile[] profiles, out byte[] formats, out uint cod);

	public delegate void wclServerProcessorEvent(object sender, wclServerClientDataConnection connection);

	public delegate void wclObexConnectEvent(object sender, string description);

	public delegate void wclObexPutBeginEvent(object sender, string name, string description, string mime, uint length, out bool accept);

	public delegate void wclObexPutCompletedEvent(object sender, int error, Stream stream, out bool accept);

	public delegate void wclObexPutProgressEvent(object sender, uint position, uint length, out bool @continue);

	public static class wclUUIDs
	{
		public static readonly Guid OBEXObjectPushServiceClass_UUID = new Guid("00001105-0000-1000-8000-00805f9b34fb");
	}

	public class wclBluetoothSdpProfile
	{
		public ushort Uuid { get; set; }
		public ushort Version { get; set; }
	}

	public class wclBluetoothRadio
	{
		public int GetName(out string name)
		{
			name = string.Empty;
			return wclBluetoothManager.NoRadio;
		}

		public int SetName(string name)
		{
			return wclBluetoothManager.NoRadio;
		}

		public int SetDiscoverable(bool discoverable)
		{
			return wclBluetoothManager.NoRadio;
		}
	}

	public class wclBluetoothManager
	{
		/// <summary>
		/// The error code every call returns: no Bluetooth radio.
		/// </summary>
		public const int NoRadio = 1;

		public event EventHandler AfterOpen;
		public event wclBluetoothPinRequestEvent OnPinRequest;

		public int Open(bool async)
		{
			return NoRadio;
		}

		public int Close()
		{
			return 0;
		}

		public int GetClassicRadio(out wclBluetoothRadio radio)
		{
			radio = null;
			return NoRadio;
		}
	}

	public class wclRfCommServer
	{
		public bool Authentication { get; set; }
		public Guid Service { get; set; }
		public string ServiceName { get; set; }

		public event wclServerProcessorEvent OnCreateProcessor;
		public event wclServerProcessorEvent OnDestroyProcessor;
		public event wclRfCommServerGetSdpAttributesEvent GetSdpAttributes;

		public int Listen(wclBluetoothRadio radio)
		{
			return wclBluetoothManager.NoRadio;
		}

		public int Close()
		{
			return 0;
		}
	}

	public class wclObexOppServer : wclDataProcessor
	{
		public wclObexOppServer(wclServerClientDataConnection connection)
		{
			Connection = connection;
			connection.Processor = this;
		}

		public wclServerClientDataConnection Connection { get; private set; }

		public event wclObexConnectEvent OnConnect;
		public event wclObexPutBeginEvent OnPutBegin;
		public event wclObexPutCompletedEvent OnPutCompleted;
		public event wclObexPutProgressEvent OnPutProgress;

		public int Accept(string description)
		{
			return 0;
		}
	}
}

namespace wclCommunication
{
	public abstract class wclDataProcessor : IDisposable
	{
		public void Dispose()
		{
		}
	}

	public class wclServerClientDataConnection
	{
		public wclDataProcessor Processor { get; set; }

		public void Disconnect()
		{
		}
	}
}
