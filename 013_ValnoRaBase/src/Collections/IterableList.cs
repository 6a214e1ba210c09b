using System;
using System.Collections.Generic;
using System.Linq;

namespace ValnoRa.Base.Collections
{
	/// <summary>
	/// Rappresenta una lista su cui e' possibile settare e navigare tra i vari elementi contenuti.
	/// La lista e' da considerarsi come una tape un cui e' possibile muovere il cursore ed estrarne il
	/// contenuto o aggiungervi dati.
	/// E' possibile controllare se si e' raggiunto o meno il primo o l'ultimo elemento.
	/// </summary>
	/// <typeparam name="T">Tipo degli elementi.</typeparam>
	public class IterableList<T> : List<T>
	{
		#region Campi privati
		/// <summary>
		/// -1 means no current element. Reading Current in that state throws.
		/// </summary>
		private int cursor = -1;
		#endregion

		#region Costruttore
		/// <summary>
		/// Inizializza una nuova lista vuota.
		/// </summary>
		public IterableList()
		{
		}

		/// <summary>
		/// Aggiunge gli elementi della collection come elementi successivi al corrente.
		/// </summary>
		/// <param name="collection">Collection da aggiungere.</param>
		public void AddItemsAfterCurrent(IEnumerable<T> collection)
		{
			// With the cursor at -1 the items go at the start. The cursor is not moved, so the
			// first new item becomes the next one.
			InsertRange(cursor + 1, collection);
		}

		/// <summary>
		/// Inizializza una nuova lista contenente gli elementi copiati dalla collection.
		/// </summary>
		/// <param name="collection"></param>
		public IterableList(IEnumerable<T> collection) : base(collection)
		{
		}
		#endregion

		#region Proprietà
		/// <summary>
		/// Ottiene l'elemento corrente.
		/// </summary>
		public T Current { get { return this[cursor]; } }
		#endregion
 
		#region Metodi pubblici
		/// <summary>
		/// Verifica se e' presente un elemento successivo.
		/// </summary>
		/// <returns>True se e' presente un elemento successivo, false altrimenti.</returns>
		public bool CanMoveToNext() { return cursor < Count - 1; }

		/// <summary>
		/// Verifica se e' presente un elemento precedente.
		/// <remark>
		/// Se il predicate e' specificato lo spostamento e' possibile solo se l'elemento precedente soddisfa il predicate.
		/// </remark>
		/// </summary>
		/// <param name="predicate">Predicato da verificare.</param>
		/// <returns>True se e' presente un elemento precedente, false altrimenti.</returns>
		public bool CanMoveToPrevious(Func<T, bool> predicate = null)
		{
			// At index 0 or -1 there is no previous element.
			if (cursor > 0)
			{
				if (predicate == null) return true;
				// Looks at every earlier element, not only the one just before, so true means some
				// earlier element matches.
				return GetRange(0, cursor).Any(predicate);
			}
			return false;
		}

		/// <summary>
		/// Elimina tutti gli elementi precedenti quello corrente.
		/// Come conseguenza il corrente diventa il primo.
		/// </summary>
		public void ClearPrevious()
		{
			if (cursor > 0)
			{
				// This removes exactly cursor items from the front. For example, with the cursor
				// at 3, items 0, 1 and 2 go and the current item ends up at index 0.
				for (int i = 0; i < cursor; i++) RemoveAt(0);
				cursor = 0;
			}
		}

		/// <summary>
		/// Sposta l'attuale a una posizione.
		/// </summary>
		/// <param name="cursor">Posizione da impostare come attuale.</param>
		/// <returns>Nuovo attuale.</returns>
		public T MoveTo(int cursor)
		{
			// Not bounds-checked. An invalid position throws on the following read of Current, and
			// the cursor stays at that invalid value.
			this.cursor = cursor;
			return Current;
		}

		/// <summary>
		/// Sposta l'elemento corrente a quello successivo.
		/// </summary>
		/// <returns>Elemento successivo.</returns>
		/// <exception cref="InvalidOperationException">Non esiste un elemento successivo.</exception>
		public T MoveToNext()
		{
			if (CanMoveToNext())
			{
				++cursor;
				return Current;
			}
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Sposta l'elemento corrente a quello precedente.
		/// </summary>
		/// <returns>Elemento precedente.</returns>
		/// <exception cref="InvalidOperationException">Non esiste un elemento precedente.</exception>
		public T MoveToPrevious()
		{
			// Called without a predicate, so any index above 0 allows the move.
			if (CanMoveToPrevious())
			{
				--cursor;
				return Current;
			}
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Elimina gli elementi contenuti.
		/// Imposta l'elemento corrente come il primo da inserire.
		/// </summary>
		public void Reset()
		{
			Clear();
			// Back to the empty state, so the next MoveToNext starts from the beginning.
			cursor = -1;
		}

		#endregion
	}
}
