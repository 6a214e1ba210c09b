namespace ValnoRa.Base.DigitalSignage
{
	#region Using

	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Media;
	using ValnoRa.Base.Imaging;

	#endregion

	/// <summary>
	/// A picture shown for its minimum duration.
	/// </summary>
	public class DigitalSignageImage : DigitalSignageResource
	{
		private readonly bool uniformToFill;

		public DigitalSignageImage(string fileFullPath, bool uniformToFill)
		{
			this.FileFullPath = fileFullPath;
			this.uniformToFill = uniformToFill;
		}

		public string FileFullPath { get; private set; }

		public override FrameworkElement GetElement(Stretch stretch)
		{
			// UniformToFill set on the resource overrides the stretch the presenter asks for.
			return new Image { Source = ImagingUtils.GetBitmapImageOrNull(this.FileFullPath, false), Stretch = this.uniformToFill ? Stretch.UniformToFill : stretch };
		}
	}
}
