/*
 * Carries one FlexyPageItemControl to event handlers, and only the constructor sets it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
	public class FlexyPageItemEventArgs : EventArgs
	{
		public FlexyPageItemEventArgs(FlexyPageItemControl item)
		{
			Item = item;
		}

		public FlexyPageItemControl Item { get; private set; }
	}
}
