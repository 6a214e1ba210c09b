namespace ValnoRa.Base.Utils
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Collection related utility methods.
    /// </summary>
    public static class CollectionUtils
    {
        /// <summary>
        /// Adds the range.
        /// </summary>
        /// <typeparam name="T">Collection type.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="items">The items.</param>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {            
            foreach (T item in items)
            {
                collection.Add(item);                
            }
        }

        public static IList<T> CreateFromAction<T>(Action<Action<T>> action)
        {
            var list = new List<T>();
            action(list.GetAdder());
            return list;
        }

        public static IList<T> FilterByType<T>(this IEnumerable collection) where T : class
        {
            var list = new List<T>();
            foreach(var item in collection)
            {
                var temp = item as T;
                if (temp != null)
                {
                    list.Add(temp);
                }
            }

            return list;
        }

        /// <summary>
        /// Apply <paramref name="action"/> to every item from collection.
        /// </summary>
        /// <typeparam name="T">Collection type.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="action">The action.</param>
        public static void ForEach<T>(this ICollection<T> collection, Action<T> action)
        {
            foreach (T item in collection)
            {
                action(item);
            }
        }

        /// <summary>
        /// Gets an action capable to dump items to the specified <paramref name="collection"/>.
        /// </summary>
        /// <typeparam name="T">Collection type</typeparam>
        /// <param name="collection">Collection</param>
        /// <returns>Action to dump items</returns>
        public static Action<T> GetAdder<T>(this ICollection<T> collection)
        {
            return (T item) => collection.Add(item);
        }

        /// <summary>
        /// Gets or creates value for the specified key.
        /// </summary>
        /// <typeparam name="TKey">Key type</typeparam>
        /// <typeparam name="TValue">Value type</typeparam>
        /// <param name="cache">The cache</param>
        /// <param name="key">The key</param>
        /// <param name="getValue">Method used to create a value</param>
        /// <returns>Value</returns>
        public static TValue GetOrCreateValue<TKey, TValue>(this IDictionary<TKey, TValue> cache, TKey key, Func<TValue> getValue)
        {            
            TValue result = default(TValue);
            if (!cache.TryGetValue(key, out result))
            {
                result = getValue();

                if (null != result)
                {
                    cache.Add(key, result);
                }
            }

            return result;
        }
        
        public static IEnumerable<List<T>> GetRanges<T>(this List<T> items, int noOfItemsPerGroup)
        {
            var temp = new List<T>(noOfItemsPerGroup);
            foreach (T item in items)
            {
                temp.Add(item);

                if (temp.Count == noOfItemsPerGroup)
                {
                    yield return temp;
                    temp = new List<T>(noOfItemsPerGroup);
                }
            }

            if (temp.Count > 0)
            {
                yield return temp;
            }
        }

        /// <summary>
        /// Determines whether the collection has elements.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <returns>True if it has elements, otherwise false</returns>
        public static bool HasElements(this ICollection collection)
        {
            return ((null != collection) && (collection.Count > 0));
        }

        /// <summary>
        /// Replaces the with range.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="items">The items.</param>
        public static void ReplaceWithRange(this IList collection, IEnumerable items)
        {
            collection.Clear();

            foreach (object item in items)
            {
                collection.Add(item);
            }
        }

        /// <summary>
        /// Replaces items in the specified collection with 
        /// items from the <paramref name="items"/> collection.
        /// </summary>
        /// <typeparam name="T">Collection type.</typeparam>
        /// <param name="collection">The collection.</param>
        /// <param name="items">The items.</param>
        public static void ReplaceWithRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (collection != items)
            {
                collection.Clear();
                AddRange(collection, items);
            }
        }
        
        public static List<List<T>> Split<T>(this IEnumerable<T> source, int count)
        {
            return source.Select((x, i) => new { Index = i, Value = x })
                  .GroupBy(x => x.Index / count)
                  .Select(x => x.Select(v => v.Value).ToList())
                  .ToList();
        }
    }
}
