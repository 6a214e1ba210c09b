/*
 * Maps string ids to Command objects on one owner element and runs them through WPF routed
 * commands. Every id travels as the parameter of ApplicationCommands.New, which a binding on the
 * owner handles. Ids with a key gesture also get an input binding on the enclosing window that
 * raises ApplicationCommands.Open, and the window's binding for Open raises New again on the
 * owner. Register only queues work that runs on each Loaded, once the window is known, and
 * Unloaded takes the window command bindings away.
 */
namespace ValnoRa.Base.Commanding
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using System.Windows.Input;

	public sealed class CommandRegistry
	{
		public CommandRegistry(FrameworkElement owner)
		{
			this.owner = owner;
			owner.Loaded += (sender, e) =>
				{
					// Falls back to the main window when the owner is not inside a Window.
					var window = WindowsUtils.FindAncestor<Window>(owner) ?? Application.Current.MainWindow;
					foreach (var binding in thisElementKeyGestureBindings)
						if (!window.CommandBindings.Contains(binding))
							window.CommandBindings.Add(binding);
					// These actions run again on every Loaded; the id check inside each one keeps
					// a reload from adding the same command or input bindings twice.
					foreach (var action in registerCommandActions)
						action();
					// Makes WPF ask CanExecute again now that commands exist.
					CommandManager.InvalidateRequerySuggested();
				};
			owner.Unloaded += (sender, e) =>
				{
					var window = WindowsUtils.FindAncestor<Window>(owner) ?? Application.Current.MainWindow;
					foreach (var binding in thisElementKeyGestureBindings)
						if (window.CommandBindings.Contains(binding))
							window.CommandBindings.Remove(binding);
				};

			var commandBinding = new CommandBinding(uniqueCommand);
			commandBinding.CanExecute += WhenCanExecute;
			commandBinding.Executed += WhenExecuted;
			owner.CommandBindings.Add(commandBinding);
		}

		#region Public Methods

		public void Execute(string commandId)
		{
			ApplicationCommands.New.Execute(commandId, owner);
		}

		public void Register(string commandId, Action execute, KeyGesture defaultKeyGesture = null)
		{
			Register(commandId, owner => execute(), defaultKeyGesture);
		}

		public void Register(string commandId, Action<DependencyObject> execute, KeyGesture defaultKeyGesture = null)
		{
			Register(commandId, execute, () => true, defaultKeyGesture);
		}

		public void Register(string commandId, Action execute, Func<bool> canExecute, KeyGesture defaultKeyGesture = null)
		{
			Register(commandId, owner => execute(), canExecute, defaultKeyGesture);
		}

		public void Register(string commandId, Action<DependencyObject> execute, Func<bool> canExecute, KeyGesture defaultKeyGesture = null)
		{
			Register(commandId, new RelayCommand(execute, canExecute), defaultKeyGesture);
		}

		/// <summary>
		/// Nothing is stored until the owner loads; if one id is registered twice, the first
		/// registration wins.
		/// </summary>
		public void Register(string commandId, Command command, KeyGesture defaultKeyGesture = null)
		{
			registerCommandActions.Add(
				() =>
					{
						if (!registeredCommands.ContainsKey(commandId))
						{
							registeredCommands.Add(commandId, command);
							if (defaultKeyGesture != null)
							{
								owner.InputBindings.Add(new InputBinding(uniqueCommand, defaultKeyGesture) { CommandParameter = commandId });
								var window = WindowsUtils.FindAncestor<Window>(owner) ?? Application.Current.MainWindow;
								// Each registry adds a single Open binding to the window, shared
								// by all of its gestures.
								if (!IsKeyGestureCommandRegistered(window))
									RegisterKeyGestureCommand(window);
								window.InputBindings.Add(new InputBinding(mainWindowKeyGestureCommand, defaultKeyGesture) { CommandParameter = commandId });
							}
						}
					});
		}

		#endregion Public Methods

		#region Private Methods

		private Command FindCommand(object commandParameter)
		{
			// With no Window ancestor or no parameter this yields null, so the routed event stays
			// unhandled and other New handlers can still act on it.
			if (WindowsUtils.FindAncestor<Window>(owner) != null && commandParameter != null)
			{
				var commandId = Convert.ToString(commandParameter);
				Command cmd;
				if (registeredCommands.TryGetValue(commandId, out cmd))
					return cmd;
			}
			return null;
		}

		private bool IsKeyGestureCommandRegistered(FrameworkElement element)
		{
			foreach (var binding in thisElementKeyGestureBindings)
				if (element.CommandBindings.Contains(binding))
					return true;
			return false;
		}

		private void RegisterKeyGestureCommand(FrameworkElement element)
		{
			var binding = new CommandBinding(mainWindowKeyGestureCommand);
			// Only checks that the id is registered; the command's own CanExecute is asked once
			// New reaches the owner.
			binding.CanExecute += (sender, e) => e.CanExecute = registeredCommands.ContainsKey(Convert.ToString(e.Parameter));
			binding.Executed += (sender, e) =>
			{
				uniqueCommand.Execute(Convert.ToString(e.Parameter), owner);
				e.Handled = true;
			};
			thisElementKeyGestureBindings.Add(binding);
			element.CommandBindings.Add(binding);
		}

		private void WhenCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var cmd = FindCommand(e.Parameter);
			if (cmd != null)
			{
				e.CanExecute = cmd.CanExecute();
				e.Handled = true;
			}
		}

		private void WhenExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			var cmd = FindCommand(e.Parameter);
			if (cmd != null)
			{
				// The element that started the event becomes the source passed to the command and
				// the element used for any error dialog.
				cmd.Execute((DependencyObject)e.OriginalSource);
				e.Handled = true;
			}
		}

		#endregion Private Methods

		private readonly RoutedCommand mainWindowKeyGestureCommand = ApplicationCommands.Open;

		private readonly FrameworkElement owner;

		private readonly List<Action> registerCommandActions = new List<Action>();

		private readonly Dictionary<string, Command> registeredCommands = new Dictionary<string, Command>();

		private readonly RoutedCommand uniqueCommand = ApplicationCommands.New;

		/// <summary>
		/// Holds the window bindings this registry created, so Unloaded removes only these and
		/// leaves other window bindings alone.
		/// </summary>
		private List<CommandBinding> thisElementKeyGestureBindings = new List<CommandBinding>();
	}
}
