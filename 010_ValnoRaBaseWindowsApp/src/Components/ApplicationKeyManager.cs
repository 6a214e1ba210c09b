/*
 * Runs registered callbacks when keys are pressed or released in the application's main window,
 * while the given element is loaded. Callbacks are kept per key in two dictionaries, one for
 * presses and one for releases. Callbacks registered without a key are stored under Key.System and
 * run for every key. The element's Loaded event hooks the main window's preview key events, and
 * Unloaded unhooks them. A set of held keys makes a held key fire its press callbacks only once
 * until it is released.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.Logging;
using System.Windows;
using System.Windows.Input;

namespace ValnoRa.Base.WindowsApp.Components
{
	public class ApplicationKeyManager
	{
		/// <summary>
		/// Shared by every instance; while true, both key handlers log and return before touching
		/// the held keys or running callbacks.
		/// </summary>
		private static bool suspended = false;

		public static void Resume()
		{
			suspended = false;
		}

		public static void Suspend()
		{
			suspended = true;
		}

		private readonly object actionsSyncObject;
		private readonly ICollection<Key> currentDownKeys;
		private readonly IDictionary<Key, IList<Action>> onKeyDownActions;
		private readonly IDictionary<Key, IList<Action>> onKeyUpActions;
		/// <summary>
		/// Nothing is observed until the element raises Loaded, because the main window is hooked
		/// only then.
		/// </summary>
		public ApplicationKeyManager(FrameworkElement element)
		{
			actionsSyncObject = new object();
			currentDownKeys = new HashSet<Key>();
			onKeyDownActions = new Dictionary<Key, IList<Action>>();
			onKeyUpActions = new Dictionary<Key, IList<Action>>();
			element.Loaded += WhenLoaded;
			element.Unloaded += WhenUnloaded;
			Logger = LogManager.GetLogger(this);
		}
		private Logger Logger { get; set; }

		public void OnKeyDown(Key key, Action action)
		{
			AddAction(key, action, onKeyDownActions);
		}

		public void OnKeyDown(Action action)
		{
			AddAction(Key.System, action, onKeyDownActions);
		}

		public void OnKeyUp(Action action)
		{
			AddAction(Key.System, action, onKeyUpActions);
		}

		public void OnKeyUp(Key key, Action action)
		{
			AddAction(key, action, onKeyUpActions);
		}

		/// <summary>
		/// The list for a key is created on first use, and adding the same action twice makes it
		/// run twice.
		/// </summary>
		private void AddAction(Key key, Action action, IDictionary<Key, IList<Action>> actions)
		{
			lock (actionsSyncObject)
			{
				if (!actions.ContainsKey(key))
				{
					actions.Add(key, new List<Action>());
				}
				actions[key].Add(action);
			}
		}

		/// <summary>
		/// Runs the key's callbacks in the order they were added while holding the lock; a key with
		/// no entry does nothing.
		/// </summary>
		private void PerformActions(Key key, IDictionary<Key, IList<Action>> actions)
		{
			lock (actionsSyncObject)
			{
				IList<Action> tempActions;
				if (actions.TryGetValue(key, out tempActions))
				{
					foreach (Action action in tempActions)
					{
						action();
					}
				}

			}
		}

		private void WhenLoaded(object sender, RoutedEventArgs e)
		{
			Application.Current.MainWindow.PreviewKeyDown += WhenPreviewKeyDown;
			Application.Current.MainWindow.PreviewKeyUp += WhenPreviewKeyUp;
		}

		/// <summary>
		/// Auto-repeat sends repeated key-down events for a held key, but only the first one passes
		/// the set check. Catch-all callbacks run before key-specific ones. For Key.System itself
		/// only the catch-all list runs, so nothing runs twice.
		/// </summary>
		private void WhenPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (suspended)
			{
				Logger.Info("WhenPreviewKeyDown, ma sospeso");
				return;
			}

			lock (currentDownKeys)
			{
				if (currentDownKeys.Contains(e.Key))
				{
					return;
				}
				currentDownKeys.Add(e.Key);
			}
			PerformActions(Key.System, onKeyDownActions);
			if (e.Key != Key.System)
			{
				PerformActions(e.Key, onKeyDownActions);
			}
		}

		/// <summary>
		/// Release callbacks run even when the key was never recorded as down.
		/// </summary>
		private void WhenPreviewKeyUp(object sender, KeyEventArgs e)
		{
			if (suspended)
			{
				Logger.Info("WhenPreviewKeyUp, ma sospeso");
				return;
			}

			lock (currentDownKeys)
			{
				if (currentDownKeys.Contains(e.Key))
				{
					currentDownKeys.Remove(e.Key);
				}
			}
			PerformActions(Key.System, onKeyUpActions);
			if (e.Key != Key.System)
			{
				PerformActions(e.Key, onKeyUpActions);
			}
		}

		private void WhenUnloaded(object sender, RoutedEventArgs e)
		{
			Application.Current.MainWindow.PreviewKeyDown -= WhenPreviewKeyDown;
			Application.Current.MainWindow.PreviewKeyUp -= WhenPreviewKeyUp;
		}
	}
}
