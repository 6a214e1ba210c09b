using System;

namespace ValnoRa.Base.Utils
{
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;

	public static class CollectionUtils
	{
		public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			foreach (var item in items)
				collection.Add(item);
		}

		/// <summary>
		/// chunkSize must be positive; with zero or less the loop never ends. Each pass
		/// re-enumerates source from the start through the stacked Skip calls.
		/// </summary>
		public static IEnumerable<List<T>> Chunk<T>(this IEnumerable<T> source, int chunkSize)
		{
			while (source.Any())
			{
				yield return source.Take(chunkSize).ToList();
				source = source.Skip(chunkSize);
			}
		}

		/// <summary>
		///     Utility method to help in the creation of lists from a Action to a ICollection.Add (or a functional call which uses
		///     a yield return).
		///     It's easier when Action accepts the ICollection.Add directly but in the other cases you can attach a lamba to
		///     specify the proper way to add it
		/// </summary>
		public static IList<T> CreateFromAction<T>(Action<Action<T>> action)
		{
			var list = new List<T>();
			action(list.GetAdder());
			return list;
		}

		/// <summary>
		/// Picks the chunk size that spreads items over the fewest chunks. With 10 items and a
		/// maximum of 4, the sizes tried are 10, 5 and then 4, giving chunks 4, 4 and 2.
		/// </summary>
		public static List<List<T>> DistributedChunk<T>(this ICollection<T> source, int maxChunkSize)
		{
			int n = 1;
			int value = source.Count;
			while (value > maxChunkSize)
			{
				value = source.Count / n + source.Count % n;
				n++;
			}

			return source.Chunk(value).ToList();
		}

		public static IList<T> FilterByType<T>(this IEnumerable collection) where T : class
		{
			var list = new List<T>();
			foreach (var item in collection)
			{
				var t = item as T;
				if (t != null)
					list.Add(t);
			}
			return list;
		}

		public static void ForEach<T>(this IEnumerable<T> collection, Action<T> action)
		{
			foreach (var item in collection)
				action(item);
		}

		public static Action<T> GetAdder<T>(this ICollection<T> collection)
		{
			return item => collection.Add(item);
		}

		public static TValue GetOrCreateValue<TKey, TValue>(this IDictionary<TKey, TValue> cache, TKey key, Func<TValue> getValue)
		{
			TValue value;
			if (!cache.TryGetValue(key, out value))
			{
				value = getValue();
				// A null result is returned but not cached, so getValue runs again on the next
				// call.
				if (value != null)
					cache.Add(key, value);
			}
			return value;
		}

		public static IEnumerable<List<T>> GetRanges<T>(this List<T> items, int noOfItemsPerGroup)
		{
			var noOfItemsPerGroupList = new List<T>(noOfItemsPerGroup);

			foreach (var item in items)
			{
				noOfItemsPerGroupList.Add(item);
				if (noOfItemsPerGroupList.Count == noOfItemsPerGroup)
				{
					yield return noOfItemsPerGroupList;
					// Each yielded group is a new list that is not touched afterwards.
					noOfItemsPerGroupList = new List<T>(noOfItemsPerGroup);
				}
			}

			if (noOfItemsPerGroupList.Count > 0)
				yield return noOfItemsPerGroupList;
		}

		/// <summary>
		///     Check if a collection is non-null and has elements.
		/// </summary>
		/// <param name="collection">
		///     The collection to check if has elements.
		/// </param>
		/// <returns>
		///     True or false whether or not the collection has elements.
		/// </returns>
		public static bool HasElements(this ICollection collection)
		{
			return collection != null && collection.Count > 0;
		}

		public static bool HasElementsT<T>(this ICollection<T> collection)
		{
			return collection != null && collection.Count > 0;
		}

		/// <summary>
		///     This will clear the collection first and then add the contents from the
		///     items enum
		/// </summary>
		public static void ReplaceWithRange(this IList collection, IEnumerable items)
		{
			// There is no alias check here: items is enumerated after Clear, so passing the
			// collection itself leaves it empty.
			collection.Clear();
			foreach (var item in items)
				collection.Add(item);
		}

		/// <summary>
		///     This will clear the collection first and then call AddRange with the contents from the
		///     items enum
		/// </summary>
		/// <remarks>
		///     One very important note - if items is actually a reference to collection (i.e. an alias), then
		///     this method will do nothing
		/// </remarks>
		public static void ReplaceWithRange<T>(this ICollection<T> collection, IEnumerable<T> items)
		{
			if (!ReferenceEquals(collection, items))
			{
				collection.Clear();
				collection.AddRange(items);
			}
		}

		/// <summary>
		/// Groups by index. Seven items with count 3 give 3, 3 and 1, and a count of zero throws
		/// DivideByZeroException.
		/// </summary>
		public static List<List<T>> Split<T>(this IEnumerable<T> source, int count)
		{
			return source
				.Select((x, i) => new { Index = i, Value = x })
				.GroupBy(x => x.Index / count)
				.Select(x => x.Select(v => v.Value).ToList())
				.ToList();
		}
	}
}
