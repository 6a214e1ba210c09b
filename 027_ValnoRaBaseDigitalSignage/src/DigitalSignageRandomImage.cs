namespace ValnoRa.Base.DigitalSignage
{
	#region Using

	using System;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using System.Windows.Media;

	#endregion

	/// <summary>
	/// A picture drawn at random from a folder each time it is shown.
	/// </summary>
	public class DigitalSignageRandomImage : DigitalSignageResource
	{
		private static readonly Random random = new Random();
		private static readonly string[] extensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };

		private readonly string directory;
		private readonly bool uniformToFill;
		private readonly int seed;
		private readonly SearchOption searchOption;

		/// <summary>
		/// With a seed above zero the same picture is drawn every time.
		/// </summary>
		public DigitalSignageRandomImage(string directory, bool uniformToFill, int seed, SearchOption searchOption)
		{
			this.directory = directory;
			this.uniformToFill = uniformToFill;
			this.seed = seed;
			this.searchOption = searchOption;
		}

		/// <summary>
		/// Null when the folder holds no picture.
		/// </summary>
		public override FrameworkElement GetElement(Stretch stretch)
		{
			var files = Directory.Exists(this.directory)
				? Directory.GetFiles(this.directory, "*", this.searchOption).Where(x => extensions.Contains(Path.GetExtension(x).ToLowerInvariant())).OrderBy(x => x).ToList()
				: new System.Collections.Generic.List<string>();
			if (files.Count == 0)
			{
				return null;
			}
			int index;
			lock (random)
			{
				index = (this.seed > 0 ? new Random(this.seed) : random).Next(files.Count);
			}
			return new DigitalSignageImage(files[index], this.uniformToFill).GetElement(stretch);
		}
	}
}
