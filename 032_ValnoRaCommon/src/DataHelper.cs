using System;
using System.Data;

namespace ValnoRa.Common
{
	/// <summary>
	/// Typed reads from a data row: a missing column or a null value gives the default.
	/// </summary>
	public sealed class DataHelper
	{
		private DataHelper()
		{
		}

		private static object GetRowValue(DataRow row, string column)
		{
			if (!row.Table.Columns.Contains(column) || row[column] is DBNull)
			{
				return null;
			}
			return row[column];
		}

		public static int GetRowInt32(DataRow row, string column)
		{
			return GetRowInt32(row, column, 0);
		}

		public static int GetRowInt32(DataRow row, string column, int defaultValue)
		{
			object value = GetRowValue(row, column);
			return value == null ? defaultValue : Convert.ToInt32(value);
		}

		public static string GetRowString(DataRow row, string column)
		{
			return GetRowString(row, column, string.Empty);
		}

		public static string GetRowString(DataRow row, string column, string defaultValue)
		{
			object value = GetRowValue(row, column);
			return value == null ? defaultValue : Convert.ToString(value);
		}

		public static bool GetRowBoolean(DataRow row, string column, bool defaultValue)
		{
			object value = GetRowValue(row, column);
			return value == null ? defaultValue : Convert.ToBoolean(value);
		}

		public static decimal GetRowDecimal(DataRow row, string column)
		{
			return GetRowDecimal(row, column, 0);
		}

		public static decimal GetRowDecimal(DataRow row, string column, decimal defaultValue)
		{
			object value = GetRowValue(row, column);
			return value == null ? defaultValue : Convert.ToDecimal(value);
		}

		/// <summary>
		/// The reader's rows as the one table of a new data set.
		/// </summary>
		public static DataSet ConvertDataReaderToDataSet(IDataReader reader)
		{
			DataSet dataSet = new DataSet();
			DataTable table = new DataTable();
			table.Load(reader);
			dataSet.Tables.Add(table);
			return dataSet;
		}
	}
}
