// Stand-in for DevExpress.Xpf.Controls.Book, written from the kiosk's callers: a plain WPF control
// over a list of pages (DataSource) that shows the page at PageIndex and raises PageIndexChanging and
// PageIndexChanged when it moves. The page-curl rendering of the original is not reproduced.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Controls
{
	public enum PageType { Left, Right }

	public class PageIndexChangingEventArgs : EventArgs
	{
		public PageIndexChangingEventArgs(int oldPageIndex, int newPageIndex)
		{
			OldPageIndex = oldPageIndex;
			NewPageIndex = newPageIndex;
		}

		public int OldPageIndex { get; private set; }

		public int NewPageIndex { get; private set; }
	}

	public class Book : ContentControl
	{
		private object dataSource;
		private int pageIndex;

		public event EventHandler<PageIndexChangingEventArgs> PageIndexChanging;

		public event EventHandler PageIndexChanged;

		public PageType FirstPage { get; set; }

		public Size ActiveAreaSize { get; set; }

		public object DataSource
		{
			get { return dataSource; }
			set { dataSource = value; ShowPage(); }
		}

		public int PageCount
		{
			get { return dataSource is ICollection pages ? pages.Count : 0; }
		}

		public int PageIndex
		{
			get { return pageIndex; }
			set
			{
				if (value == pageIndex)
					return;
				PageIndexChanging?.Invoke(this, new PageIndexChangingEventArgs(pageIndex, value));
				pageIndex = value;
				ShowPage();
				PageIndexChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		private void ShowPage()
		{
			IList pages = dataSource as IList;
			Content = pages != null && pageIndex >= 0 && pageIndex < pages.Count ? pages[pageIndex] : null;
		}
	}
}
