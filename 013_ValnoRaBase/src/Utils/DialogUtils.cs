namespace ValnoRa.Base.Utils
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Windows;
	using ValnoRa.Base.IO;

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

		/// <summary>
		/// Null when the user cancels. The folder of the chosen file is remembered under
		/// usedDirectoryId and offered next time.
		/// </summary>
		public static FileInfoEx SelectFileToOpen(string usedDirectoryId, string filter, string initialDirectory = null)
		{
			var files = SelectFiles(usedDirectoryId, filter, initialDirectory, false);
			return files.Count == 0 ? null : new FileInfoEx(files.First());
		}

		/// <summary>
		/// Empty when the user cancels.
		/// </summary>
		public static ICollection<string> SelectFilesToOpen(string usedDirectoryId, string filter, string initialDirectory = null)
		{
			return SelectFiles(usedDirectoryId, filter, initialDirectory, true);
		}

		/// <summary>
		/// Null when the user cancels. The chosen folder is remembered under usedDirectoryId.
		/// </summary>
		public static DirectoryInfoEx SelectDirectory(string usedDirectoryId = null, string initialDirectory = null)
		{
			using (var dialog = new System.Windows.Forms.FolderBrowserDialog { SelectedPath = UsedDirectoryUtils.GetUsedDirectory(usedDirectoryId, initialDirectory) ?? string.Empty })
			{
				if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				{
					return null;
				}
				if (!string.IsNullOrEmpty(usedDirectoryId))
				{
					UsedDirectoryUtils.SetUsedDirectory(usedDirectoryId, dialog.SelectedPath);
				}
				return new DirectoryInfoEx(dialog.SelectedPath);
			}
		}

		/// <summary>
		/// Null when the user cancels. A filter that is only an extension (".zip") offers that
		/// extension. The folder of the chosen file is remembered under usedDirectoryId.
		/// </summary>
		public static FileInfoEx SelectFileToSave(string usedDirectoryId, string fileName, string initialDirectory = null, string filter = null, string title = null)
		{
			var dialog = new Microsoft.Win32.SaveFileDialog
			{
				FileName = fileName,
				Filter = filter != null && !filter.Contains("|") ? "*" + filter + "|*" + filter : filter,
				Title = title,
				InitialDirectory = UsedDirectoryUtils.GetUsedDirectory(usedDirectoryId, initialDirectory)
			};
			if (dialog.ShowDialog() != true)
			{
				return null;
			}
			if (!string.IsNullOrEmpty(usedDirectoryId))
			{
				UsedDirectoryUtils.SetUsedDirectory(usedDirectoryId, Path.GetDirectoryName(dialog.FileName));
			}
			return new FileInfoEx(dialog.FileName);
		}

		public static bool ShowQuestion(DependencyObject owner, string message)
		{
			return ShowMessage(owner, message, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
		}

		public static void ShowWarning(DependencyObject owner, string message)
		{
			ShowMessage(owner, message, MessageBoxButton.OK, MessageBoxImage.Warning);
		}

		private static ICollection<string> SelectFiles(string usedDirectoryId, string filter, string initialDirectory, bool multiselect)
		{
			var dialog = new Microsoft.Win32.OpenFileDialog
			{
				Filter = filter,
				Multiselect = multiselect,
				InitialDirectory = UsedDirectoryUtils.GetUsedDirectory(usedDirectoryId, initialDirectory)
			};
			if (dialog.ShowDialog() != true)
			{
				return new List<string>();
			}
			if (!string.IsNullOrEmpty(usedDirectoryId))
			{
				UsedDirectoryUtils.SetUsedDirectory(usedDirectoryId, Path.GetDirectoryName(dialog.FileName));
			}
			return dialog.FileNames.ToList();
		}
	}
}
