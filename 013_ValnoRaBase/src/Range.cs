/*
 * An immutable pair of comparable bounds whose Contains check treats both minimum and maximum as
 * inclusive.
 */
namespace ValnoRa.Base {

	public struct Range<T> where T : System.IComparable<T> {
		#region Fields

		private T maximum;

		private T minimum;

		#endregion

		#region Constructors and Destructors

		public Range(T minimum, T maximum) {
			this.minimum = minimum;
			this.maximum = maximum;
		}

		#endregion

		#region Public Properties

		public T Maximum {
			get {
				return this.maximum;
			}
		}

		public T Minimum {
			get {
				return this.minimum;
			}
		}

		#endregion

		#region Public Methods and Operators

		public bool Contains(T value) {
			// Both ends count, so a range of 1 to 5 contains 1 and 5. The bounds are never
			// reordered, so a minimum above the maximum matches nothing.
			return this.minimum.CompareTo(value) <= 0 && this.maximum.CompareTo(value) >= 0;
		}

		public override string ToString() {
			return string.Format("{0} - {1}", this.minimum, this.maximum);
		}

		#endregion
	}
}
