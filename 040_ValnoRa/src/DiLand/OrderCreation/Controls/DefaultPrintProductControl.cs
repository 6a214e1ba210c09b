namespace ValnoRa.DiLand.OrderCreation.Controls
{
	using System.Windows;
	using System.Windows.Controls;
	using ValnoRa.DiLand.Library.Domain;
	using static ValnoRa.Base.Lang;

	/// <summary>
	/// Shows the default print product, for the question whether to keep it.
	/// </summary>
	public class DefaultPrintProductControl : UserControl
	{
		public DefaultPrintProductControl(Product product)
		{
			var panel = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
			panel.Children.Add(new TextBlock { Text = LocManager.GetString("S_Config_Settings_DefaultPrintProduct"), FontSize = 22 });
			panel.Children.Add(new TextBlock { Text = product == null ? string.Empty : product.GetTranslatedString(LocManager.CurrentLanguage, "Name", product.NameInCentimetersOrInches), FontSize = 30 });
			Content = panel;
		}
	}
}
