/*
 * Opens a pair of full-screen, topmost windows on each non-primary display and tracks them by
 * display id, so a display's customer monitor can be looked up later. ShowCustomerMonitors first
 * closes any open pairs, then numbers the secondary displays from 1. For each display, a slideshow
 * window is shown and linked to an owner window, which is then registered and shown. Lookups and
 * closing share the dictionary under a lock.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp.Windows;
using ValnoRa.DiLand.WindowsApp.Helpers;

namespace ValnoRa.DiLand.WindowsApp
{
    public class CustomerMonitorManager
    {
		private object monitorsSyncObject = new object();
		private IDictionary<string, ICustomerMonitor> openedMonitors = new Dictionary<string, ICustomerMonitor>();

		public void CloseCustomerMonitors()
		{
			ICustomerMonitor[] monitorsToClose;
			// The windows are copied out and the dictionary is cleared under the lock, while Close
			// runs outside it.
			lock (monitorsSyncObject)
			{
				monitorsToClose = new ICustomerMonitor[openedMonitors.Count];
				openedMonitors.Values.CopyTo(monitorsToClose, 0);
				openedMonitors.Clear();
			}

			// Each owner window closes with the slideshow window it controls.
			foreach (CustomerMonitorWindow window in monitorsToClose)
			{
				if (window.SlideshowControlledWindow != null)
				{
					window.SlideshowControlledWindow.Close();
				}
				window.Close();
			}
		}

		public ICustomerMonitor GetCustomerMonitorById(string id)
		{
			if (!string.IsNullOrEmpty(id))
			{
				lock (monitorsSyncObject)
				{
					if (openedMonitors.ContainsKey(id))
					{
						return openedMonitors[id];
					}
				}
			}

			// A null, empty or unknown id gets a NullCustomerMonitor, so callers never receive
			// null.
			return new NullCustomerMonitor();
		}

		public void ShowCustomerMonitors()
		{
			// Closing first empties the dictionary, so the Add below does not meet a display id
			// left over from an earlier call.
			CloseCustomerMonitors();

			int slideshowMonitorId = 1;
			foreach (Display display in DisplayHelper.GetActiveDisplays())
			{
				if (!display.IsPrimary)
				{
					ShowMonitor(slideshowMonitorId, display);
					slideshowMonitorId++;
				}
			}
		}

		private void ShowMonitor(int slideshowMonitorId, Display display)
		{
			var customerMonitorWindow = new CustomerMonitorWindow(slideshowMonitorId, display, false)
			{
				Top = display.Top,
				Left = display.Left,
				Width = display.Width,
				Height = display.Height,
				Topmost = true
			};

			StartSlideshowMonitor(slideshowMonitorId, display, customerMonitorWindow);

			lock (monitorsSyncObject)
			{
				// Dictionary.Add throws ArgumentException if two active displays report the same
				// DisplayId.
				openedMonitors.Add(display.DisplayId, customerMonitorWindow);
			}

			customerMonitorWindow.Show();
			customerMonitorWindow.ShowSlideshow();
		}

		private void StartSlideshowMonitor(int slideshowMonitorId, Display display, CustomerMonitorWindow ownerWindow)
		{
			var customerMonitorWindow = new CustomerMonitorWindow(slideshowMonitorId, display, true)
			{
				Top = display.Top,
				Left = display.Left,
				Width = display.Width,
				Height = display.Height,
				Topmost = true
			};

			if (ownerWindow != null)
			{
				ownerWindow.SlideshowControlledWindow = customerMonitorWindow;
			}

			customerMonitorWindow.Show();
			customerMonitorWindow.ShowSlideshow();

			if (display.IsPrimary)
			{
				customerMonitorWindow.WindowState = WindowState.Maximized;
				customerMonitorWindow.Focus();
			}
		}

	}
}
