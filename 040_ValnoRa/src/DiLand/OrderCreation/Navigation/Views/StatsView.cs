/*
 * StatsView shows statistics and exports them, with its layout and data chosen by the mode passed
 * to the constructor. In Kiosk mode it hosts one StatsViewControl; in any other mode it hosts tabs
 * with two event stats controls and a daily registrations page. The registered commands reset the
 * statistics or export them. Both exports share GetDataSet, which runs a mode-dependent list of
 * SQL queries on the XPO data layer's connection, fills in ID, Date and Time columns, and adds a
 * printer table built by reflection. The controls list is filled in OnApplyTemplate, so Reset
 * clears the child controls only after the template has been applied.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.IO;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Logging;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.Controls;
using ValnoRa.DiLand.OrderCreation.Misc;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.WindowsApp;
using OfficeOpenXml;

namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    public class StatsView : OrderViewBase
    {
        /// <summary>
        /// Fixed at construction; it picks both the layout in OnApplyTemplate and the queries in
        /// GetDataSet, where a mode other than Kiosk or Fun adds no query tables, only Printers.
        /// </summary>
        private readonly StatsViewMode mode;
        private ContentControl container;
        /// <summary>
        /// Filled from the visual tree once the template is applied; Reset calls Reset on each
        /// entry.
        /// </summary>
        private List<StatsViewControl> controls = new List<StatsViewControl>();

        static StatsView()
        {
            // Points the default style key at this type, so WPF looks up a StatsView template,
            // which must contain a ContentControl named PART_Container.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(StatsView), new FrameworkPropertyMetadata(typeof(StatsView)));
        }
        public StatsView(StatsViewMode mode)
            : base(null)
        {
            this.mode = mode;
        }
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The as-cast yields null if the part is missing or has another type, and the next
            // lines use container without a check, so the template must supply it.
            container = GetTemplateChild("PART_Container") as ContentControl;
            if (mode == StatsViewMode.Kiosk)
            {
                container.Content = new StatsViewControl(new StatsViewController());
            }
            else
            {
                TabControl tab = new TabControl();
                tab.Items.Add(new TabItem() { Header = LocManager.GetString("S_Views_Stats_Pages_TakenPhotos"), Content = new StatsViewControl(new EventStatsViewController()) });
                tab.Items.Add(new TabItem() { Header = LocManager.GetString("S_Views_Stats_Pages_SoldPhotos"), Content = new StatsViewControl(new EventPhotoStatsViewController()) });
                // This page is not a StatsViewControl, so it is never added to controls and is
                // left alone by Reset.
                tab.Items.Add(new TabItem() { Header = LocManager.GetString("Registrazioni giornaliere"), Content = new EventDailyRegistrationsControl() });
                container.Content = tab;
            }
            // Collects the stats controls placed under the container so that Reset can reach them.
            controls.AddRange(container.GetVisualChildren<StatsViewControl>());
        }
        protected override void RegisterCommands(CommandRegistry r)
        {
            base.RegisterCommands(r);
            // Binds the command names to the private actions below.
            r.Register("Reset", () => Reset());
            r.Register("ExportToExcel", () => ExportToExcel());
            r.Register("ExportToXml", () => ExportToXml());
        }
        /// <summary>
        /// Builds one string-typed table per collection, one column per listed property name,
        /// resolving properties on the first object's runtime type, so every object is read through
        /// that type's properties.
        /// </summary>
        private void AddObjects<T>(DataSet ds, String name, ICollection<T> objects, IEnumerable<string> props)
        {
            // An empty collection adds no table at all, so that sheet is simply absent from the
            // export.
            if (objects.Count == 0)
                return;

            var dtb = ds.Tables.Add(name);
            var type = objects.First().GetType();

            foreach (var p in props.Select(x => type.GetProperty(x)))
            {
                dtb.Columns.Add(p.Name, typeof(String));
            }

            foreach (var o in objects)
            {
                var dr = dtb.NewRow();
                // Write-only properties are skipped, so their cells stay DBNull.
                foreach (var p in props.Select(x => type.GetProperty(x)).Where(x => x.CanRead))
                {
                    try
                    {
                        // A null value becomes an empty string, and a getter or conversion that
                        // throws writes ERROR, so one bad property does not abort the export.
                        dr[p.Name] = Convert.ToString(p.GetValue(o, null) ?? String.Empty);
                    }
                    catch
                    {
                        dr[p.Name] = "ERROR";
                    }
                }
                dtb.Rows.Add(dr);
            }
        }
        private void ExportToExcel()
        {
            List<string> fileName = new List<string>();
            fileName.Add("Statistics");
            if (DiLandApp.Core.Settings.MachineDescription.HasContent())
            {
                fileName.Add(DiLandApp.Core.Settings.MachineDescription);
            }
            fileName.Add(DateTime.Now.ToString("yyyyMMdd"));
            fileName.Add(DateTime.Now.ToString("HHmmss"));
            // Gives a name like Statistics_<machine>_yyyyMMdd_HHmmss.xlsx.
            string opFileName = String.Join("_", fileName.ToArray()) + ".xlsx";
            // Null when the user cancels the dialog, in which case nothing is built or written.
            var file = DialogUtils.SelectFileToSave("ExportStatsToExcel", opFileName);
            if (file != null)
            {
                using (var pck = new ExcelPackage())
                {
                    pck.Workbook.Properties.Author = String.Empty;
                    pck.Workbook.Properties.Title = "Stats";

                    var dataSet = GetDataSet();
                    foreach (DataTable tab in dataSet.Tables)
                    {
                        // Sheet titles are the localized table names, so the same table key gives
                        // a different sheet name per language.
                        String tabTitle = LocManager.GetString(tab.TableName);
                        var ws = pck.Workbook.Worksheets.Add(tabTitle);
                        ws.Name = tabTitle; //Setting Sheet's name
                        ws.Cells.Style.Font.Size = 14; //Default font size for whole sheet
                        ws.Cells.Style.Font.Name = "Arial"; //Default Font name for whole sheet

                        //Create Headers and format them 
                        ws.Cells.LoadFromDataTable(tab, true, OfficeOpenXml.Table.TableStyles.Light11);
                        // Runs after the data is loaded, so column widths fit the actual contents.
                        ws.Cells.AutoFitColumns();
                    }

                    //Save your file
                    Byte[] bin = pck.GetAsByteArray();
                    // The whole workbook is built in memory and written in one call, replacing any
                    // existing file at that path.
                    File.WriteAllBytes(file.FullName, bin);
                }

            }
        }
        private void ExportToXml()
        {
            var file = DialogUtils.SelectFileToSave("ExportStatsToXml", "Stats.xml");
            if (file != null)
            {
                var ds = GetDataSet();
                // Writing the schema keeps table structure and column types, so the file can be
                // read back into a DataSet with the same shape.
                ds.WriteXml(file.FullName, XmlWriteMode.WriteSchema);
            }
        }
        private DataSet GetDataSet()
        {
            DataSet ds = new DataSet();

            // Each pair holds the table title used as the sheet name and the SQL that fills it.
            var queries = new List<Tuple<string, string>>();

            if (mode == StatsViewMode.Kiosk)
            {
                queries.Add(Tuple.Create("Stats", DomainHelper.GetStatsQuery()));
                queries.Add(Tuple.Create("Marketing", "SELECT DISTINCT EndUserPhone AS Phone, EndUserEmail AS Email FROM [Stats] WHERE AgreeToReceiveEmailMarketing = 1"));
                // The per-order photo listing is only included when the program tag statsphotos is
                // set.
                if (DiLandApp.Core.Settings.HasProgramTag("statsphotos"))
                {
                    queries.Add(Tuple.Create(LocManager.GetString("Photos"), @"
            select O.[Number] AS OrderNumber, date(O.Date) as OrderDate, OE.Number AS Envelope, P.Name as Product, OP.FileName, OP.Quantity, OL.UnitPrice as UnitPrice, O.Price as OrderPrice
            from [Order] O, OrderEnvelope OE, OrderLine OL, [OrderPage] OP, Product P
            where OE.[Order] = O.Oid
            and OL.OrderEnvelope = OE.Oid
            and OP.OrderLine = OL.Oid
            and P.[Oid] = OL.Product
            order by OrderNumber, Envelope, P.Name, FileName
            "));
                }
            }

            if (this.mode == StatsViewMode.Fun)
            {
                // DATEADD(dd, 0, DATEDIFF(dd, 0, CreatedOn)) truncates the timestamp to midnight,
                // so photos are grouped per calendar day; the empty Date column is filled from
                // RecordDate after reading.
                queries.Add(Tuple.Create(LocManager.GetString("S_Views_Stats_Pages_TakenPhotos"), @"SELECT DATEADD(dd, 0, DATEDIFF(dd, 0, acq.CreatedOn)) AS RecordDate, '' AS Date, DATEPART(year, acq.CreatedOn) AS Year, DATEPART(month, acq.CreatedOn) AS Month, DATEPART(day, acq.CreatedOn)
                         AS Day, eventItem.Name AS Event, acq.Name AS [Session], acq.[Group] AS [Group], photogr.Name AS Photographer,
                         tagItem.Name AS Tag, COUNT(*) AS TakenPhotos, SUM(ph.PrintedQuantity) AS PrintedQuantity, SUM(ph.Printed) AS Printed, SUM(ph.ExportedQuantity) AS ExportedQuantity, SUM(ph.Exported) AS Exported
               FROM      EventPhotoAcquisition2 AS acq INNER JOIN
                         EventPhoto2 AS ph ON ph.PhotoAcquisition = acq.Oid LEFT OUTER JOIN
                         EventPartecipation2 AS part ON part.Oid = acq.Partecipation LEFT OUTER JOIN
                         EventPhotographer2 AS photogr ON photogr.Oid = part.Photographer LEFT OUTER JOIN
                         EventPhotoTags2 AS tags ON tags.Photos = ph.Oid LEFT OUTER JOIN
                         EventTag2 AS tag ON tag.Oid = tags.Tags LEFT OUTER JOIN
                         PresentationItem AS tagItem ON tagItem.Oid = tag.Oid INNER JOIN
                         Event2 AS ev ON ev.Oid = acq.Event INNER JOIN
                         PresentationItem AS eventItem ON eventItem.Oid = ev.Oid
            GROUP BY DATEADD(dd, 0, DATEDIFF(dd, 0, acq.CreatedOn)), DATEPART(year, acq.CreatedOn), DATEPART(month, acq.CreatedOn), DATEPART(day, acq.CreatedOn), eventItem.Oid, eventItem.Name, acq.Name, acq.[Group],
                         photogr.Oid, photogr.Name, tag.Oid, tagItem.Name"));
                // 1 AS ID and the empty Date and Time are placeholders that the loop below
                // overwrites with a row number and the formatted RecordDate.
                queries.Add(Tuple.Create(LocManager.GetString("S_Views_Stats_Pages_SoldPhotos"), @"SELECT 1 AS ID, '' AS Date, '' AS Time, Year, Month, Day, Hour, DayOfWeek, EventName AS Event, EventPhotographerName AS Photographer, EventTagName AS Tag, Product, PaperType, OutputProfile, OutputProfileChannel, Quantity, ExportedQuantity, OperatorCode, OperatorName, CreatedOn AS RecordDate FROM [EventPhotoStats]"));
                queries.Add(Tuple.Create(LocManager.GetString("S_Views_Stats_Pages_DailyRegistrations"), @"SELECT 1 AS ID, '' AS Date, '' AS Time, Attendance, Revenue, Target, TakenPhotos, PrintedPhotos, ExportedPhotos, Gifts, Date AS RecordDate FROM [EventDailyRegistration] ORDER BY RecordDate"));
            }

            using (var session = new DevExpress.Xpo.Session())
            {
                // Removes objects that XPO has only marked as deleted, so they do not show up in
                // the raw queries that follow.
                session.PurgeDeletedObjects();

                // The queries run as plain SQL on the default data layer's connection rather than
                // through the session's object mapping.
                var conn = DevExpress.Xpo.XpoDefault.DataLayer.Connection;

                foreach (var item in queries)
                {
                    // Each query has its own try, so a failing query is logged and skipped while
                    // the remaining tables are still exported.
                    try
                    {
                        string sql = item.Item2;
                        using (var cmd = conn.CreateCommand())
                        {
                            cmd.CommandText = sql;
                            using (var dr = cmd.ExecuteReader())
                            {
                                // Adds the reader's rows to ds as a table titled by the query's
                                // first item.
                                CommonUtils.ReadDataTable(dr, item.Item1, ds);
                            }
                            // Every table in ds is revisited after each query, not just the new
                            // one; this is harmless because RecordDate is removed after the first
                            // pass and renumbering IDs gives the same result.
                            foreach (DataTable dt in ds.Tables)
                            {
                                var recordDateColumn = dt.Columns["RecordDate"];
                                int index = 0;
                                foreach (DataRow row in dt.Rows)
                                {
                                    // IDs start at 1 and follow row order, so a table with three
                                    // rows gets 1, 2 and 3.
                                    index++;
                                    if (dt.Columns["ID"] != null)
                                    {
                                        row["ID"] = index;
                                    }
                                    if (recordDateColumn != null)
                                    {
                                        // A direct cast, so a null RecordDate throws and lands in
                                        // the catch below, ending processing for this query.
                                        var value = (DateTime)row[recordDateColumn];
                                        if (dt.Columns["Date"] != null)
                                        {
                                            // The short date and time strings follow the current
                                            // culture, so exports differ by machine locale.
                                            row["Date"] = value.ToShortDateString();
                                        }
                                        if (dt.Columns["Time"] != null)
                                        {
                                            row["Time"] = value.ToShortTimeString();
                                        }
                                    }
                                }
                                if (recordDateColumn != null)
                                {
                                    // Dropped once copied into Date and Time, so exports show only
                                    // the formatted values and later passes skip this table's
                                    // dates.
                                    dt.Columns.Remove(recordDateColumn);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.GetLogger(this).Error(ex);
                    }
                }
            }

            // Refreshes the registry first so the Printers table reflects the current printer
            // state.
            DiLandApp.Core.RefreshPrinterQueuePrinterRegistry();
            // Column names are these property names; a registry with no printers adds no Printers
            // table.
            AddObjects(ds, "Printers", PrinterQueuePrinterRegistry.Instance.Printers.ToList(), new[] { "PrinterName", "SerialNumber", "ReadableFirmwareVersion", "MediaSize", "LifeCount", "MatteCount", "RemainingPrintsAsString" });

            return ds;
        }
        private void Reset()
        {
            // The reset runs in the callback handed to the confirmation prompt, identified by its
            // message key.
            this.ShowConfirmation("S_Views_Stats_ResetConfirmationMessage", () =>
                {
                    // Clears the stored statistics first, then each collected control resets its
                    // own display.
                    Stats.Reset();
                    this.controls.ForEach(x => x.Reset());
                });
        }
    }
}
