/*
 * Edits the attendance, revenue and gift counts of one day's event registration. Given an existing
 * registration, the fields are filled from it and the date is locked; otherwise today's date and
 * zeros are shown. Confirm parses the fields and writes them to the registration, fetching or
 * creating one for the parsed date in the session when none was passed in.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base.Utils;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.ComponentModel;

namespace ValnoRa.DiLand.OrderCreation.Controls {
	/// <summary>
	/// Interaction logic for AddEventDailyRegistrationControl.xaml
	/// </summary>
	public partial class AddEventDailyRegistrationControl : UserControl, IConfirmable {

		private EventDailyRegistration registration;
		private Session session;

		public AddEventDailyRegistrationControl(Session session, EventDailyRegistration registration = null) {
			InitializeComponent();
			this.registration = registration;
			this.session = session;
			if (this.registration != null) {
				dateTextBox.Text = registration.Date.ToString("dd/MM/yyyy");
				attendanceTextBox.Text = registration.Attendance.ToString();
				revenueTextBox.Text = registration.Revenue.ToString("N");
				giftTextBox.Text = registration.Gifts.ToString();
				// An existing registration keeps its date: Confirm still parses this field, but
				// uses the date only to look up a registration when none was given.
				dateTextBox.IsReadOnly = true;
			} else {
				dateTextBox.Text = DateTime.Today.ToString("dd/MM/yyyy");
				attendanceTextBox.Text = 0.ToString();
				revenueTextBox.Text = 0.ToString("N");
				giftTextBox.Text = 0.ToString();
			}
		}

		public bool Confirm() {
			try {
				// Parsing uses the current culture and the day-first pattern that formatted the fields, and
				// any parse failure is shown and leaves the dialog open by returning false.
				DateTime date = DateTime.ParseExact(dateTextBox.Text, "d/M/yyyy", CultureInfo.CurrentCulture).Date;
				if (this.registration == null) {
					// Once assigned here, later Confirm calls reuse this registration without
					// looking the date up again.
					registration = EventDailyRegistration.GetOrCreateDailyRegistrationByDate(session, date);
				}
				// The fields are written one at a time, so if parsing revenue or gifts fails, the
				// attendance already assigned stays on the registration.
				registration.Attendance = int.Parse(attendanceTextBox.Text);
				registration.Revenue = Decimal.Parse(revenueTextBox.Text);
				registration.Gifts = Int32.Parse(giftTextBox.Text);
				return true;
			} catch (Exception e) {
				DialogUtils.ShowException(this, e);
				return false;
			}
		}
	}
}
