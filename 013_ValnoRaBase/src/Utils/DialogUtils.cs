namespace ValnoRa.Base.Utils
{
	using System;
	using System.Windows;

	/// <summary>
	/// Message boxes owned by the window that holds the given element.
	/// </summary>
	public static class DialogUtils
	{
		public static bool ShowConfirmation(DependencyObject owner, string message)
		{
			return ShowMessage(owner, message, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.OK;
		}

		public static void ShowError(DependencyObject owner, string message)
		{
			ShowMessage(owner, message, MessageBoxButton.OK, MessageBoxImage.Error);
		}

		public static void ShowException(DependencyObject owner, Exception exception)
		{
			ShowError(owner, exception.Message);
		}

		public static void ShowInformation(DependencyObject owner, string message)
		{
			ShowMessage(owner, message, MessageBoxButton.OK, MessageBoxImage.Information);
		}

		public static MessageBoxResult ShowMessage(DependencyObject owner, string message, MessageBoxButton button, MessageBoxImage image)
		{
			var window = owner == null ? null : Window.GetWindow(owner);
			return window == null
				? MessageBox.Show(message, string.Empty, button, image)
				: MessageBox.Show(window, message, window.Title, button, image);
		}

		public static bool ShowQuestion(DependencyObject owner, string message)
		{
			return ShowMessage(owner, message, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
		}

		public static void ShowWarning(DependencyObject owner, string message)
		{
			ShowMessage(owner, message, MessageBoxButton.OK, MessageBoxImage.Warning);
		}
	}
}
