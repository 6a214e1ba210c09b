/*
 * Describes photo statistics computed straight from the event tables. The query joins
 * acquisitions, photos and events, plus the optional photographer and tag rows. The fields group
 * by date, event, session, group, photographer or tag, and count and sum the photo flags. The
 * ratios are computed in SQL as floats and displayed with a percent format.
 */
using System;
using System.Collections.Generic;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.OrderCreation.Misc {
	public class EventStatsViewController : StatsViewControllerBase {
		public override string GetQuery() {
			// Tags come in through LEFT OUTER JOIN, so a photo with three tags yields three rows
			// and an untagged photo yields one row with null tag columns. COUNT(*) and every sum
			// count these rows.
			return @"SELECT {0} FROM
            EventPhotoAcquisition2 AS acq INNER JOIN
            EventPhoto2 AS ph ON ph.PhotoAcquisition = acq.Oid LEFT OUTER JOIN
            EventPartecipation2 AS part ON part.Oid = acq.Partecipation LEFT OUTER JOIN
            EventPhotographer2 AS photogr ON photogr.Oid = part.Photographer LEFT OUTER JOIN
            EventPhotoTags2 AS tags ON tags.Photos = ph.Oid LEFT OUTER JOIN
            EventTag2 AS tag ON tag.Oid = tags.Tags LEFT OUTER JOIN
            PresentationItem AS tagItem ON tagItem.Oid = tag.Oid INNER JOIN
            Event2 AS ev ON ev.Oid = acq.Event INNER JOIN
            PresentationItem AS eventItem ON eventItem.Oid = ev.Oid
            {1}";
		}

		protected override ICollection<StatsQueryField> GetFields() {
			return new List<StatsQueryField>{
				StatsQueryField.Field("S_Stats_Column_None", string.Empty, typeof(string)),
				StatsQueryField.Field("S_Stats_Column_Date", "DATEADD(dd, 0, DATEDIFF(dd, 0, acq.CreatedOn))", typeof(DateTime), "dd/MM/yyyy"),
				StatsQueryField.Field("S_Stats_Column_Yaer", "DATEPART(year, acq.CreatedOn)", typeof(int)),
				StatsQueryField.Field("S_Stats_Column_Month", "DATEPART(month, acq.CreatedOn)", typeof(int)),
				StatsQueryField.Field("S_Stats_Column_EventName", "eventItem.Name", typeof(string)),
				StatsQueryField.Field("S_Stats_Column_EventSessionName", "acq.Name", typeof(string)),
				StatsQueryField.Field("S_Stats_Column_EventGroup", "acq.[Group]", typeof(string)),
				StatsQueryField.Field("S_Stats_Column_EventPhotographerName", "photogr.Name", typeof(string)),
				StatsQueryField.Field("S_Stats_Column_EventTagName", "tagItem.Name", typeof(string)),
				StatsQueryField.Aggregate("S_Stats_Column_TakenPhotos", "COUNT(*)", typeof(int)),
				StatsQueryField.Aggregate("S_Stats_Column_PrintedPhotos", "SUM(ph.PrintedQuantity)", typeof(int)),
				StatsQueryField.Aggregate("S_Stats_Column_SoldPhotos", "SUM(ph.Printed)", typeof(int)),
				StatsQueryField.Aggregate("S_Stats_Column_PercSoldPhotos", "CAST(SUM(ph.Printed) AS FLOAT) / CAST(COUNT(*) AS FLOAT)", typeof(decimal), "0.00 %"),
				StatsQueryField.Aggregate("S_Stats_Column_ExportedQuantityPhotos", "SUM(ph.ExportedQuantity)", typeof(int)),
				StatsQueryField.Aggregate("S_Stats_Column_ExportedPhotos", "SUM(ph.Exported)", typeof(int)),
				StatsQueryField.Aggregate("S_Stats_Column_PercExportedPhotos", "CAST(SUM(ph.Exported) AS FLOAT) / CAST(COUNT(*) AS FLOAT)", typeof(decimal), "0.00 %")
			};
		}
	}
}
