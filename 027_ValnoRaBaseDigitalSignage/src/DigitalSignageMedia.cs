namespace ValnoRa.Base.DigitalSignage
{
	#region Using

	using System.Windows;
	using System.Windows.Media;
	using DigitalSignage.Controls;

	#endregion

	/// <summary>
	/// A video or other media file, played to its end.
	/// </summary>
	public class DigitalSignageMedia : DigitalSignageResource
	{
		#region Fields (1)

		private readonly bool uniformToFill;

		#endregion Fields

		#region Constructors (1)

		public DigitalSignageMedia(string fileFullPath, bool uniformToFill)
		{
			this.FileFullPath = fileFullPath;
			this.uniformToFill = uniformToFill;
		}

		#endregion Constructors

		#region Properties (1)

		public string FileFullPath
		{
			get;
			private set;
		}

		#endregion Properties

		#region Methods (1)

		// Public Methods (1) 

		public override FrameworkElement GetElement(Stretch stretch)
		{
			// UniformToFill set on the resource overrides the stretch the presenter asks for.
			return new DigitalSignageMediaControl(this, this.uniformToFill ? Stretch.UniformToFill : stretch);
		}

		#endregion Methods
	}
}
