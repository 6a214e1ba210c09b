/*
 * Sends receipt text as-is to a printer on a serial port. Each call opens a new port set to 8 data
 * bits, no parity, one stop bit and XON/XOFF flow control, writes the text, and closes the port.
 */
using System.IO.Ports;

namespace ValnoRa.DiLand.WindowsApp.Receipts.TextPrinters
{
    class SerialPortTextPrinter : TextPrinter
    {
        private readonly int baudRate;
        private readonly string portName;

        public SerialPortTextPrinter(string portName, int baudRate)
        {
            this.portName = portName;
            this.baudRate = baudRate;
        }

        public override void PrintText(string text)
        {
            using (var serialPort = CreatePort())
            {
                serialPort.Open();

                try
                {
                    // Both buffers are emptied first, so nothing still queued on the port goes out
                    // ahead of this receipt or is read with it.
                    serialPort.DiscardOutBuffer();
                    serialPort.DiscardInBuffer();
                    serialPort.Write(text);
                }
                finally
                {
                    serialPort.Close();
                }
            }
        }

        private SerialPort CreatePort()
        {
            return new SerialPort(portName, baudRate)
            {
                Parity = Parity.None,
                DataBits = 8,
                StopBits = StopBits.One,
                Handshake = Handshake.XOnXOff
            };
        }
    }
}
