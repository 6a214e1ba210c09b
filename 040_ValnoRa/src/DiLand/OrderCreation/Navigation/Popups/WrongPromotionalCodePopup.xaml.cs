/*
 * WPF user control that shows a message string its caller passes in.
 */
using System.Windows.Controls;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Popups {
	/// <summary>
	/// Interaction logic for WrongPromotionalCodePopup.xaml
	/// </summary>
	public partial class WrongPromotionalCodePopup : UserControl {
		public WrongPromotionalCodePopup()
		{
			InitializeComponent();
		}
		/// <summary>
		/// Chains to this() first so InitializeComponent creates MessageTextBlock before its text
		/// is set.
		/// </summary>
		public WrongPromotionalCodePopup(string message) :this()
		{
			this.MessageTextBlock.Text = message;
		}
	}
}
