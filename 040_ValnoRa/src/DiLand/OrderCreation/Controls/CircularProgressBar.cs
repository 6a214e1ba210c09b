namespace ValnoRa.DiLand.OrderCreation.Controls
{
	using System.Windows.Controls;

	/// <summary>
	/// A busy indicator that runs for as long as it is visible.
	/// </summary>
	public class CircularProgressBar : ProgressBar
	{
		public CircularProgressBar()
		{
			IsIndeterminate = true;
			Width = 100;
			Height = 10;
		}
	}
}
