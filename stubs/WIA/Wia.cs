// Stand-in for the Windows Image Acquisition COM interop (a Windows device API): the members the
// callers use. The device manager lists no device, so none is ever connected.
using System.Collections;

namespace WIA
{
	public enum WiaDeviceType
	{
		UnspecifiedDeviceType = 0,
		ScannerDeviceType = 1,
		CameraDeviceType = 2,
		VideoDeviceType = 3
	}

	public interface DeviceManager
	{
		DeviceInfos DeviceInfos { get; }
	}

	public class DeviceManagerClass : DeviceManager
	{
		private readonly DeviceInfos deviceInfos = new DeviceInfos();

		public DeviceInfos DeviceInfos { get { return deviceInfos; } }
	}

	public class DeviceInfos : IEnumerable
	{
		public int Count { get { return 0; } }
		public IEnumerator GetEnumerator() { return new DeviceInfo[0].GetEnumerator(); }
	}

	public class Properties : IEnumerable
	{
		private readonly ArrayList items = new ArrayList();

		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
	}

	public class Property
	{
		private object value;

		public string Name { get; private set; }
		public object get_Value() { return value; }
	}

	public class DeviceInfo
	{
		private DeviceInfo() { }

		public string DeviceID { get; private set; }
		public WiaDeviceType Type { get; private set; }
		public Properties Properties { get; private set; }
		public Device Connect() { return new Device(); }
	}

	public class Device
	{
		internal Device() { }

		public string DeviceID { get; private set; }
		public Properties Properties { get; private set; }
		public WiaDeviceType Type { get; private set; }
		public Items Items { get; private set; }
		public Item ExecuteCommand(string commandID) { return null; }
	}

	public class Items : IEnumerable
	{
		private readonly ArrayList items = new ArrayList();

		public int Count { get { return items.Count; } }
		public void Remove(int index) { items.RemoveAt(index - 1); }
		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
	}

	public class Item
	{
		public Properties Properties { get; private set; }
		public object Transfer(string formatID) { return null; }
	}

	public class Vector
	{
		public object BinaryData { get { return new byte[0]; } }
	}

	public class ImageFile
	{
		public void SaveFile(string filename) { }
	}
}
