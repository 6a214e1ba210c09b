/*
 * Event data holding a format string, a FlexyDataObject and an OnlyIfNotExsts flag, all fixed by
 * the constructor and read-only afterwards.
 */
using System;

namespace ValnoRa.ZenmeNix.Flexy.Controls {
	public class FlexyCutItemEventArgs : EventArgs {
		public FlexyCutItemEventArgs(bool onlyIfNotExsts, string format, FlexyDataObject obj) {
			OnlyIfNotExsts = onlyIfNotExsts;
			Format = format;
			Object = obj;
		}

		public string Format { get; private set; }

		public FlexyDataObject Object { get; private set; }

		public bool OnlyIfNotExsts { get; private set; }
	}
}
