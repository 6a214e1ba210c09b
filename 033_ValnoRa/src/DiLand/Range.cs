namespace ValnoRa.DiLand
{
	/// <summary>
	/// A closed interval of counts (pages, images): both ends included.
	/// </summary>
	public class Range
	{
		private int min;
		private int max;

		public Range(int min, int max)
		{
			this.min = min;
			this.max = max;
		}

		public int Min
		{
			get { return min; }
		}

		public int Max
		{
			get { return max; }
		}
	}
}
