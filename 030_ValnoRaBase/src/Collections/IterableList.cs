/*
 * Keeps a List with a cursor that starts at -1, before the first item. MoveToNext and
 * MoveToPrevious step the cursor only while the Can checks allow it, and throw otherwise. MoveTo
 * sets the cursor with no check, and Current indexes by it, so reading Current before any move
 * throws.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace ValnoRa.Base.Collections
{
	public class IterableList<T> : List<T>
	{
		public IterableList() : base() { }

		public IterableList(IEnumerable<T> collection) : base(collection) { }

		public T Current { get { return this[cursor]; } }

		int cursor = -1;

		public void AddItemsAfterCurrent(IEnumerable<T> collection)
		{
			// With the cursor at -1, the items go to the front; otherwise they go right after
			// Current.
			InsertRange(cursor + 1, collection);
		}

		public bool CanMoveToNext()
		{
			return cursor < Count - 1;
		}

		public bool CanMoveToPrevious(Func<T, bool> predicate = null)
		{
			if (cursor > 0)
			{
				if (predicate == null)
					return true;
				return GetRange(0, cursor).Any(predicate);
			}
			return false;
		}

		public void ClearPrevious()
		{
			if (cursor > 0)
			{
				// Removes the head item cursor times. With cursor 3, items 0 to 2 go and the old
				// current becomes index 0.
				for (int i = 0; i < cursor; i++)
					RemoveAt(0);
				cursor = 0;
			}
		}

		public T MoveTo(int cursor)
		{
			this.cursor = cursor;
			return Current;
		}

		public T MoveToNext()
		{
			if (CanMoveToNext())
			{
				++cursor;
				return Current;
			}
			throw new InvalidOperationException();
		}

		public T MoveToPrevious()
		{
			if (CanMoveToPrevious())
			{
				--cursor;
				return Current;
			}
			throw new InvalidOperationException();
		}

		public void Reset()
		{
			Clear();
			cursor = -1;
		}
	}
}
