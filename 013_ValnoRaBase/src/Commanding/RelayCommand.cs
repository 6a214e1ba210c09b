/*
 * Adapts delegates to Command: OnExecute hands the source element to the execute delegate, and
 * CanExecute asks the optional predicate.
 */
namespace ValnoRa.Base.Commanding
{
	using System;
	using System.Windows;

	public class RelayCommand : Command
	{
		#region Constructors

		public RelayCommand(Action<DependencyObject> execute, Func<bool> canExecute = null)
		{
			this.execute = execute;
			this.canExecute = canExecute;
		}

		#endregion Constructors

		#region Public Methods

		public override bool CanExecute()
		{
			// Without a predicate the command is always enabled.
			if (canExecute == null)
				return true;
			return canExecute();
		}

		#endregion Public Methods

		#region Protected Methods

		protected override void OnExecute(DependencyObject source)
		{
			execute(source);
		}

		#endregion Protected Methods

		#region Fields

		private readonly Func<bool> canExecute;

		private readonly Action<DependencyObject> execute;

		#endregion Fields
	}
}
