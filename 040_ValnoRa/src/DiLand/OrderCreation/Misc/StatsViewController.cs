/*
 * Describes order statistics read from the Stats source. The grouping columns cover product,
 * paper, output profile, media, printer and time, plus operators when any exist. The totals are
 * counts, quantity and price sums, and averages. Three columns or pairs depend on runtime checks:
 * a per-day date column on SQLite, the operator columns, and the cash columns when
 * SupportsLanleDor is set. The list is therefore rebuilt from the current settings on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Misc {
	public class StatsViewController : StatsViewControllerBase {
		public override string GetQuery() {
			return "SELECT {0} FROM [Stats] {1}";
		}

		protected override ICollection<StatsQueryField> GetFields() {
			Dictionary<int, string> paperTypes = new Dictionary<int, string>();
			// Maps each PaperType member's integer to its string value, labelled later through the
			// CASE that Select builds.
			foreach (Enum type in Enum.GetValues(typeof(PaperType))) {
				paperTypes[Convert.ToInt32(type)] = EnumUtils.GetStringValue(type);
			}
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
				StatsQueryField.Field("S_Stats_Column_MediaInput", "MediaInput", typeof(string)),
				StatsQueryField.Field("S_Views_PrintersStatus_DeviceID", "PrinterModel", typeof(string)),
				StatsQueryField.Field("S_Views_PrintersStatus_InstalledMediaSize", "PrinterMediaSize", typeof(string)),
				StatsQueryField.Field("S_Views_PrintersStatus_PaperMediaType", "PrinterMediaClass", typeof(string)),
			};
			// DATE(RegisteredOn) is added only on SQLite and sorts newest first, like Year.
			if (DomainHelper.IsSQLite()) {
				fields.Add(StatsQueryField.Field("S_Stats_Column_Date", "DATE(RegisteredOn)", typeof(string), orderByDesc: true));
			}
			fields.AddRange(new[] {
				StatsQueryField.Field("S_Stats_Column_Yaer", "Year", typeof(int), orderByDesc: true),
				StatsQueryField.Field("S_Stats_Column_Month", "Month", typeof(int)),
				StatsQueryField.Field("S_Stats_Column_DayOfWeek", "DayOfWeek", typeof(int), enumValues: days)
			});
			if (OrderOperator.ThereAreOperators()) {
				fields.AddRange(new[] {
					StatsQueryField.Field("S_Stats_Column_OperatorCode", "OperatorCode", typeof(string)),
					StatsQueryField.Field("S_Stats_Column_OperatorName", "OperatorName", typeof(string))
				});
			}
			fields.AddRange(new[] {
				StatsQueryField.Aggregate("S_Stats_Column_NoOfOrders", "COUNT(*) AS NoOfOrders", typeof(int)),
				StatsQueryField.Aggregate("S_Stats_Column_Quantity", "SUM(Quantity) AS Quantity", typeof(int)),
				StatsQueryField.Aggregate("S_Stats_Column_AvgQuantity", "AVG(Quantity) AS AvgQuantity", typeof(decimal), "0.00"),
				StatsQueryField.Aggregate("S_Stats_Column_Price", "SUM(Price) AS Price", typeof(decimal), "C"),
				StatsQueryField.Aggregate("S_Stats_Column_AvgPrice", "AVG(Price) AS AvgPrice", typeof(decimal), "C")
			});
			if (DiLandApp.Core.SystemSettings.SupportsLanleDor) {
				// IFNULL makes a group whose values are all null sum to 0 instead of null. For
				// example, three rows with PaidCash null give 0.
				fields.AddRange(new[] {
					StatsQueryField.Aggregate("S_Stats_Column_PaidCash", "SUM(IFNULL(PaidCash, 0)) AS PaidCash", typeof(decimal), "C"),
					StatsQueryField.Aggregate("S_Stats_Column_CashbackAmount", "SUM(IFNULL(CashbackAmount, 0)) AS CashbackAmount", typeof(decimal), "C")
				});
			}
			return fields;
		}
	}
}
