// Stand-in for the DevExpress command base (DevExpress.Utils.Commands.Command) and the Book's page
// commands, written from the kiosk's callers: next and previous turn one leaf (two pages).
using System;
using DevExpress.Utils.Commands;

namespace DevExpress.Utils.Commands
{
	public abstract class Command
	{
		public abstract void Execute();
	}
}

namespace DevExpress.Xpf.Controls
{
	public class BookNextPageCommand : Command
	{
		private readonly Book book;

		public BookNextPageCommand(Book book)
		{
			this.book = book;
		}

		public override void Execute()
		{
			if (book.PageIndex < book.PageCount - 1)
				book.PageIndex = Math.Min(book.PageIndex + 2, book.PageCount - 1);
		}
	}

	public class BookPreviousPageCommand : Command
	{
		private readonly Book book;

		public BookPreviousPageCommand(Book book)
		{
			this.book = book;
		}

		public override void Execute()
		{
			book.PageIndex = Math.Max(book.PageIndex - 2, 0);
		}
	}
}
