namespace ValnoRa.DiLand.OrderCreation.Controls
{
	using System.Windows.Controls;
	using System.Windows.Input;
	using static ValnoRa.Base.Lang;

	/// <summary>
	/// The commands beside the photo journal board: move between the photos, turn the current one
	/// and go on. Each button runs its command by name through ApplicationCommands.New.
	/// </summary>
	public class PJPCommandsPanel : UserControl
	{
		public PJPCommandsPanel()
		{
			var panel = new StackPanel();
			foreach (string command in new[] { "MoveToPrevPhoto", "MoveToNextPhoto", "RotateLeft", "RotateRight", "ActivateNextView" })
			{
				panel.Children.Add(new Button { Content = LocManager.GetString("S_Commands_" + command), Command = ApplicationCommands.New, CommandParameter = command, MinHeight = 60 });
			}

			Content = panel;
		}
	}
}
