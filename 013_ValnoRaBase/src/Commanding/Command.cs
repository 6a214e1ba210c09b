/*
 * Base for commands run by id: Execute calls the subclass's OnExecute and shows any exception in a
 * dialog for the source element instead of rethrowing it.
 */
namespace ValnoRa.Base.Commanding
{
	using ValnoRa.Base.Utils;
	using System;
	using System.Windows;

	public abstract class Command
	{
		#region Public Methods

		public virtual bool CanExecute()
		{
			return true;
		}

		public void Execute(DependencyObject source)
		{
			try
			{
				OnExecute(source);
			}
			catch (Exception ex)
			{
				DialogUtils.ShowException(source, ex);
			}
		}

		#endregion Public Methods

		#region Protected Methods

		protected abstract void OnExecute(DependencyObject source);

		#endregion Protected Methods
	}
}
