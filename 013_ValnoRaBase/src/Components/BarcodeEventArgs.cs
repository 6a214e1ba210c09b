/*
 * Event data carrying a barcode string, fixed at construction.
 */
using System;

namespace ValnoRa.Base.Components
{
	public class BarcodeEventArgs : EventArgs
	{
		public BarcodeEventArgs(string barcode)
		{
			Barcode = barcode;
		}

		public string Barcode { get; private set; }
	}
}
