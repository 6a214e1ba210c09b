/*
 * Drives a payment terminal over a 9600-baud, 8-bit, no-parity serial line whose port name is read
 * from the ConnectionParams section of the ini file. Outgoing commands are framed as STX, 'A', the
 * command text and ETX, and each public sender takes the same lock so that frames sent from
 * different threads do not interleave. Replies arrive through the port's DataReceived callback and
 * are rebuilt character by character; a pag_ok or pag_nok reply raises PaymentCompleted or
 * PaymentFailed. Init must open the port before any command is sent.
 */
using System;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using Org.Mentalis.Files;

namespace ValnoRa.DiLand.Library.AutomaticaSystems
{
	public class AutomaticaSystemsInterface : IAutomaticaSystemsInterface
	{
		public event EventHandler<EventArgs> PaymentCompleted;
		public event EventHandler<EventArgs> PaymentFailed;

		private const char EndOfText = (char)3;
		private const char StartOfText = (char)2;

		private readonly Logger logger;
		private readonly object locker = new object();
		private readonly StringBuilder sb = new StringBuilder();
		private readonly SerialPort serialPort;

		public AutomaticaSystemsInterface(IniReader iniReader)
			: base()
		{
			this.logger = LogManager.GetLogger(this, default(LoggerInformation));
			this.serialPort = new SerialPort();
			this.serialPort.BaudRate = 9600;
			this.serialPort.Parity = Parity.None;
			this.serialPort.DataBits = 8;
			this.serialPort.PortName = iniReader.ReadString("ConnectionParams", "PortName");
			this.serialPort.DataReceived += SerialPort_DataReceived;
		}

		#region Public Methods

		public void AbortPayment()
		{
			lock (this.locker)
			{
				SendCommand("PAGA_ABORT");
			}
		}

		public void DisableWatchDog()
		{
			throw new NotSupportedException();
		}

		public void Init()
		{
			this.serialPort.Open();
		}

		public void RefreshWatchDog()
		{
			lock (this.locker)
			{
				SendCommand("WD_ON");
			}
		}

		public void StartPayment(decimal amount)
		{
			lock (this.locker)
			{
				// The amount is truncated to whole cents and padded to six digits, so 12.345
				// becomes 1234 cents and is sent as PAG001234; PadLeft never trims, so amounts of
				// 10000.00 or more give a longer field.
				string amountInCents = Cents(amount).ToString("0").PadLeft(6, '0');
				SendCommand(String.Format("PAG{0}", amountInCents));
			}
		}

		public void UpdateRemainingPrints(int[] remainingPrints)
		{
			lock (this.locker)
			{
				var sb = new StringBuilder();
				sb.Append("STK");
				// Only the first two counts are sent, each padded to three digits, and missing
				// entries are filled with 000, so { 5 } gives STK005000.
				foreach (var li in remainingPrints.Take(2))
				{
					sb.Append(li.ToString().PadLeft(3, '0'));
				}
				if (remainingPrints.Length < 2)
				{
					for (int i = 0; i < 2 - remainingPrints.Length; i++)
					{
						sb.Append("000");
					}
				}

				SendCommand(sb.ToString());
			}
		}
		#endregion

		#region Private Methods

		private int Cents(decimal amount)
		{
			return Convert.ToInt32(Math.Truncate(amount * 100));
		}

		private string CreateCommandString(string command)
		{
			return String.Format("{0}A{2}{1}", StartOfText, EndOfText, command);
		}

		private void OnPaymentCompleted()
		{
			logger.Info("OnPaymentCompleted");
			this.PaymentCompleted.RaiseSync(this, EventArgs.Empty);
		}

		private void OnPaymentFailed()
		{
			logger.Info("OnPaymentFailed");
			this.PaymentFailed.RaiseSync(this, EventArgs.Empty);
		}

		private void SendCommand(string command)
		{
			var commandString = CreateCommandString(command);
			this.serialPort.Write(commandString);
			logger.Info(commandString);
		}

		private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			while (this.serialPort.BytesToRead > 0)
			{
				// The shared buffer is reset at each STX, and a frame ends at ETX; the characters
				// of a partial frame stay buffered across callbacks until the rest arrives.
				char lastChar = (char)this.serialPort.ReadChar();
				if (lastChar == StartOfText)
				{
					this.sb.Clear();
				}

				this.sb.Append(lastChar);

				if (lastChar == EndOfText)
				{
					string message = this.sb.ToString();
					// The lookbehind takes the text between an STX followed by a lowercase 'a' and
					// the ETX, so a reply framed with 'A', like the outgoing commands, yields an
					// empty command and raises no event.
					string command = Regex.Match(message, @"(?<=\x02a)(.*?)(?=\x03)").Value;
					logger.Info(message);
					if (command == "pag_ok")
					{
						OnPaymentCompleted();
					}
					else if (command == "pag_nok")
					{
						OnPaymentFailed();
					}
				}
			}
		}

		#endregion
	}

	public class AutomaticaSystemsInterfaceSimulator : AutomaticaSystemsInterface
	{
		#region Constructors

		public AutomaticaSystemsInterfaceSimulator(IniReader iniReader) : base(iniReader)
		{
		}

		#endregion
	}
}
