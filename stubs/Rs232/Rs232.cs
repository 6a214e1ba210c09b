// Replacement for the Rs232 serial-port class (not to be had), written from the callers: the port
// settings, open, purge, write and close, over System.IO.Ports.SerialPort.
using System;
using System.IO.Ports;

namespace Rs232
{
	public class Rs232
	{
		public enum DataStopBit { StopBit_1 = 1, StopBit_2 = 2 }

		[Flags]
		public enum PurgeBuffers { TxAbort = 1, RXAbort = 2, TxClear = 4, RXClear = 8 }

		private SerialPort port;

		/// <summary>The port number: 1 is COM1.</summary>
		public int Port { get; set; } = 1;
		public int BaudRate { get; set; } = 9600;
		/// <summary>0 none, 1 odd, 2 even, 3 mark, 4 space.</summary>
		public int Parity { get; set; }
		public int DataBit { get; set; } = 8;
		public DataStopBit StopBit { get; set; } = DataStopBit.StopBit_1;
		public bool UseXonXoff { get; set; }

		public void Open()
		{
			port = new SerialPort("COM" + Port, BaudRate, (System.IO.Ports.Parity)Parity, DataBit, (StopBits)StopBit);
			port.Handshake = UseXonXoff ? Handshake.XOnXOff : Handshake.None;
			port.Open();
		}

		public void PurgeBuffer(PurgeBuffers mode)
		{
			if ((mode & PurgeBuffers.RXClear) != 0)
				port.DiscardInBuffer();
			if ((mode & PurgeBuffers.TxClear) != 0)
				port.DiscardOutBuffer();
		}

		public void Write(string data)
		{
			port.Write(data);
		}

		public void Close()
		{
			if (port != null)
				port.Close();
		}
	}
}
