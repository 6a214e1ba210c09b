using System;
using System.Collections;

namespace ValnoRa.Common
{
	/// <summary>
	/// Typed reads from a dictionary: a missing key or a null value gives the default.
	/// </summary>
	public static class DictionaryHelper
	{
		public static object GetObject(this IDictionary dictionary, object key, object defaultValue)
		{
			object value = dictionary[key];
			return value == null ? defaultValue : value;
		}

		public static string GetString(this IDictionary dictionary, object key, string defaultValue)
		{
			object value = dictionary[key];
			return value == null ? defaultValue : Convert.ToString(value);
		}

		public static int GetInteger(this IDictionary dictionary, object key, int defaultValue)
		{
			object value = dictionary[key];
			return value == null ? defaultValue : Convert.ToInt32(value);
		}

		public static bool GetBoolean(this IDictionary dictionary, object key, bool defaultValue)
		{
			object value = dictionary[key];
			return value == null ? defaultValue : Convert.ToBoolean(value);
		}

		/// <summary>
		/// Copies every entry of source into dest, replacing the values of keys dest already has.
		/// </summary>
		public static void AddRange(IDictionary source, IDictionary dest)
		{
			foreach (DictionaryEntry entry in source)
			{
				dest[entry.Key] = entry.Value;
			}
		}
	}
}
