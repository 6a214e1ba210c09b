/*
 * Pairs a value with a position and sorts by Value alone. CompareTo casts its argument, so a
 * non-SmartPoint throws.
 */
using System;

namespace ValnoRa.ZenmeNix.Flexy.Controls {
	public struct SmartPoint : IComparable {
		public double Position;
		public double Value;
		public SmartPoint(double value, double position) {
			this.Value = value;
			this.Position = position;
		}
		#region IComparable Members

		int IComparable.CompareTo(object obj) {
			return Value.CompareTo(((SmartPoint)obj).Value);
		}

		#endregion
	}
}
