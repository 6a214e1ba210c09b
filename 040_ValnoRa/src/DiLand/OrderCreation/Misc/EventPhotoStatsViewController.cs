/*
 * Describes the columns offered for photo statistics read from the EventPhotoStats source.
 * GetQuery gives the SQL skeleton, and GetFields gives the grouping columns and the summed totals
 * that fill it. The operator columns appear only while OrderOperator reports operators, so the
 * column set can differ between calls.
 */
using System;
using System.Collections.Generic;
using ValnoRa.Base.DigitalSignage;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Misc {

	public class EventPhotoStatsViewController : StatsViewControllerBase {

		public override string GetQuery() {
			// {0} sits where the column list goes and {1} follows the source name, so both
			// placeholders must stay for the caller's formatting to work.
			return "SELECT {0} FROM [EventPhotoStats] {1}";
		}

		protected override ICollection<StatsQueryField> GetFields() {
			var paperTypes = new Dictionary<int, string>();
			// Maps each PaperType member's integer to its string value, and Select later turns
			// this map into a CASE that labels the numeric PaperType column. The indexer
			// overwrites rather than throws if two members share a number.
			foreach (Enum type in Enum.GetValues(typeof(PaperType))) {
				paperTypes[Convert.ToInt32(type)] = EnumUtils.GetStringValue(type);
			}
			// Text keys numbered from Sunday = 0 to Saturday = 6, used to label the numeric
			// DayOfWeek column.
			var days = new Dictionary<int, string> {
				{ 0, "S_Texts_Sunday" },
				{ 1, "S_Texts_Monday" },
				{ 2, "S_Texts_Tuesday" },
				{ 3, "S_Texts_Wednesday" },
				{ 4, "S_Texts_Thursday" },
				{ 5, "S_Texts_Friday" },
				{ 6, "S_Texts_Saturday" }
			};
			List<StatsQueryField> fields = new List<StatsQueryField>{
				StatsQueryField.Field("S_Stats_Column_None", string.Empty, typeof(string)),
				StatsQueryField.Field("S_Stats_Column_Product", "Product", typeof(string)),
				StatsQueryField.Field("S_Stats_Column_PaperType", "PaperType", typeof(int), enumValues: paperTypes),
				StatsQueryField.Field("S_Stats_Column_OutputProfile", "OutputProfile", typeof(string)),
				StatsQueryField.Field("S_Stats_Column_OutputProfileChannel", "OutputProfileChannel", typeof(string)),
				StatsQueryField.Field("S_Stats_Column_Yaer", "Year", typeof(int)),
				StatsQueryField.Field("S_Stats_Column_Month", "Month", typeof(int)),
				StatsQueryField.Field("S_Stats_Column_DayOfWeek", "DayOfWeek", typeof(int), enumValues: days),
				StatsQueryField.Field("S_Stats_Column_EventName", "EventName", typeof(string)),
				StatsQueryField.Field("S_Stats_Column_EventPhotographerName", "EventPhotographerName", typeof(string)),
				StatsQueryField.Field("S_Stats_Column_EventTagName", "EventTagName", typeof(string)),
			};
			if (OrderOperator.ThereAreOperators()) {
				fields.AddRange(new[] {
					StatsQueryField.Field("S_Stats_Column_OperatorCode", "OperatorCode", typeof(string)),
					StatsQueryField.Field("S_Stats_Column_OperatorName", "OperatorName", typeof(string))
				});
			}
			// These two sums are the only entries here marked as aggregates, so they are the only
			// ones the base class puts on its aggregate side.
			fields.AddRange(new[] {
				StatsQueryField.Aggregate("S_Stats_Column_PrintedPhotos", "SUM(Quantity)", typeof(int)),
				StatsQueryField.Aggregate("S_Stats_Column_ExportedQuantityPhotos", "SUM(ExportedQuantity)", typeof(int))
			});
			return fields;
		}
	}
}
