using System;
using ValnoRa.Base.Workers;

namespace ValnoRa.Base.Components
{
	/// <summary>
	/// Stand-in for the barcode scanner device (a serial or keyboard-wedge reader): this machine
	/// has none, so it starts and stops but never reports a barcode.
	/// </summary>
	public class BarcodeScanner : WorkerBase
	{
		public event EventHandler<BarcodeEventArgs> BarcodeScanned;

		protected override void OnRequestStop()
		{
		}

		protected override void OnStart()
		{
		}
	}
}
