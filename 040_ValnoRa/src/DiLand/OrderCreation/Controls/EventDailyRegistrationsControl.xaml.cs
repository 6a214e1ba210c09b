/*
 * Shows the event daily registrations in a list and lets the user add, edit or delete them through
 * the "Register", "Edit" and "Delete" commands. Every change is committed on a shared unit of
 * work. After that, UpdateData drops the unit of work and reloads the list with a new one.
 */
using ValnoRa.Base.Commanding;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;
using ValnoRa.DiLand.WindowsApp;
using DevExpress.Xpo;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;

namespace ValnoRa.DiLand.OrderCreation.Controls
{
	/// <summary>
	/// Interaction logic for EventDailyRegistrationsControl.xaml
	/// </summary>
	public partial class EventDailyRegistrationsControl : UserControl
	{
		public EventDailyRegistrationsControl()
		{
			InitializeComponent();
			Loaded += WhenLoaded;
			registry = new CommandRegistry(this);
			registry.Register("Register", Register);
			registry.Register("Delete", DeleteRegistration);
			registry.Register("Edit", EditRegistration);
		}

		private void DeleteRegistration()
		{
			// Copies the selection with ToList first, so the loop does not enumerate SelectedItems
			// while the objects in it are being deleted.
			foreach(DomainObject o in listView.SelectedItems.Cast<DomainObject>().ToList())
				o.Delete();

			unitOfWork.CommitChanges();
			UpdateData();
		}

		private void EditRegistration()
		{
			EventDailyRegistration editedRegistration = listView.SelectedItem as EventDailyRegistration;

			// Only the single SelectedItem is edited, and only if it is an EventDailyRegistration;
			// with nothing selected the command does nothing.
			if(editedRegistration != null)
			{
				// The dialog gets the same unitOfWork, so the callback's CommitChanges saves the
				// edits made in it.
				this.OpenDialog("S_Views_Stats_Pages_DailyRegistrations",
					new AddEventDailyRegistrationControl(unitOfWork, editedRegistration),
					() =>
					{
						unitOfWork.CommitChanges();
						UpdateData();
					});
			}
		}

		private void Register()
		{
			this.OpenDialog("S_Views_Stats_Pages_DailyRegistrations",
				new AddEventDailyRegistrationControl(unitOfWork),
				() =>
				{
					unitOfWork.CommitChanges();
					UpdateData();
				});
		}

		private void UpdateData()
		{
			// Unbinds the list before disposing the old unit of work, so the list is not left
			// showing objects from a disposed session. On the first load unitOfWork is still null,
			// so nothing is disposed.
			listView.ItemsSource = null;

			if(unitOfWork != null)
				unitOfWork.Dispose();
			unitOfWork = new UnitOfWork();

			listView.ItemsSource = EventDailyRegistration.GetRegistrations(unitOfWork);
		}

		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			UpdateData();
		}

		private CommandRegistry registry;
		private UnitOfWork unitOfWork;
	}
}
