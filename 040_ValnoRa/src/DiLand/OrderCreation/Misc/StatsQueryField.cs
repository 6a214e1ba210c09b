/*
 * Describes one statistics column: a localized caption, the SQL expression and its CLR type, and
 * whether the column is grouped or aggregated. The Select, GroupBy and OrderBy properties turn
 * that description into SQL fragments. The constructor is private, so outside code builds fields
 * only through the two factories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using System.Text;

namespace ValnoRa.DiLand.OrderCreation.Misc {


	public class StatsQueryField {
		private StatsQueryField(string displayText, string fieldName, Type fieldType) {
			DisplayText = LocManager.GetString(displayText);
			FieldName = fieldName;
			FieldType = fieldType;
			// The alias is "A" plus the StringUtils hash of the expression, so it is never empty
			// and starts with a letter.
			Alias = "A" + ValnoRa.Base.StringUtils.Hash(fieldName);
		}

		public string Alias { get; private set; }

		public string Binding {
			get {
				if (!string.IsNullOrEmpty(Alias)) {
					return Alias;
				}
				return SafeFieldName;
			}
		}

		public string DisplayText { get; private set; }

		public Dictionary<int, string> EnumValues { get; private set; }

		public string FieldName { get; private set; }

		public Type FieldType { get; private set; }

		public string Format { get; private set; }

		public string GroupBy {
			get {
				return SafeFieldName;
			}
		}

		public bool IsAggregate { get; private set; }

		public string OrderBy {
			get {
				// Ascending order leaves a trailing space, for example "Month " versus "Year
				// DESC".
				return SafeFieldName + " " + (OrderByDesc ? "DESC" : string.Empty);
			}
		}

		public bool OrderByDesc { get; set; }

		public string SafeFieldName {
			get{
				return FieldName;
			}
		}

		public string Select {
			get {
				if (IsAggregate) {
					return SafeFieldName;
				}
				if (EnumValues == null) {
					return SafeFieldName + " AS " + Alias;
				}
				// Enum-backed columns become a CASE that maps each key to its localized text, for
				// example CASE DayOfWeek WHEN 0 THEN '...' ... ELSE '' END AS DayOfWeek. Values
				// not in the map show as an empty string.
				StringBuilder str = new StringBuilder();
				str.Append("CASE " + SafeFieldName + " ");
				foreach (var item in EnumValues) {
					string text = LocManager.GetString(item.Value);
					// Single quotes are doubled so the text stays inside the SQL literal. A null
					// text concatenates as empty, giving THEN ''.
					if (text != null) {
						text = text.Replace("'", "''");
					}
					str.Append("WHEN " + item.Key + " THEN '" + text + "' ");
				}
				str.Append("ELSE '' END AS " + FieldName);
				return str.ToString();
			}
		}

		public static StatsQueryField Aggregate(string displayText, string fieldName, Type fieldType, string format = null) {
			return new StatsQueryField(displayText, fieldName, fieldType) { IsAggregate = true, Format = format };
		}

		public static StatsQueryField Field(string displayText, string fieldName, Type fieldType, string format = null, Dictionary<int, string> enumValues = null, bool orderByDesc = false) {
			return new StatsQueryField(displayText, fieldName, fieldType) { EnumValues = enumValues, IsAggregate = false, Format = format, OrderByDesc = orderByDesc };
		}
	}
}
