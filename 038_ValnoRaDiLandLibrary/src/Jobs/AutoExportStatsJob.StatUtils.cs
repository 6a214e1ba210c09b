/*
 * Builds an Excel workbook of statistics for a date range and writes it to a path. GetDataSet runs
 * each SQL query in its list on the XPO data layer's connection, where the only query comes from
 * DomainHelper.GetStatsQuery, and reads each result into a named DataTable. It then drops rows
 * whose RecordDate lies outside from and to, renumbers ID, fills Date and Time, and removes
 * RecordDate. ExportToExcel turns each resulting table into an Arial 14 worksheet named by the
 * localized table name and fits the column widths.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using OfficeOpenXml.Table;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using static ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using OfficeOpenXml;

namespace ValnoRa.DiLand.Library.Jobs
{
    public partial class AutoExportStatsJob
    {
        private static class StatsUtils
        {
            public static void ExportToExcel(string path, DateTime from, DateTime to)
            {
                var fileInfo = new FileInfoEx(path);

                using (var p = new ExcelPackage())
                {
                    p.Workbook.Properties.Author = string.Empty;
                    p.Workbook.Properties.Title = "Stats";

                    var ds = GetDataSet(from, to);
                    foreach (DataTable dt in ds.Tables)
                    {
                        var sheetName = LocManager.GetString(dt.TableName);
                        var ws = p.Workbook.Worksheets.Add(sheetName);
                        ws.Name = sheetName;
                        ws.Cells.Style.Font.Size = 14;
                        ws.Cells.Style.Font.Name = "Arial";
                        // Passing true writes column names as a header row, and the range is
                        // formatted as a Light11 table; AutoFitColumns runs afterwards so the
                        // widths account for the loaded data.
                        ws.Cells.LoadFromDataTable(dt, true, TableStyles.Light11);

                        ws.Cells.AutoFitColumns();
                    }

                    // The workbook bytes are written with File.WriteAllBytes, which replaces any
                    // file already at the path.
                    var bin = p.GetAsByteArray();
                    System.IO.File.WriteAllBytes(fileInfo.FullName, bin);
                }
            }

            private static DataSet GetDataSet(DateTime from, DateTime to)
            {
                var ds = new DataSet();

                // Each tuple pairs a table name, which becomes the localized sheet name, with the
                // SQL that fills the table.
                var queryList = new List<Tuple<string, string>>();
                queryList.Add(Tuple.Create("Stats", DomainHelper.GetStatsQuery()));

                using (var session = new Session())
                {
                    // Objects XPO has marked as deleted are purged first, so the raw SQL that
                    // follows does not read them.
                    session.PurgeDeletedObjects();

                    var conn = XpoDefault.DataLayer.Connection;
                    foreach (var query in queryList)
                    {
                        try
                        {
                            var sql = query.Item2;
                            using (var cmd = conn.CreateCommand())
                            {
                                cmd.CommandText = sql;
                                using (var reader = cmd.ExecuteReader())
                                {
                                    CommonUtils.ReadDataTable(reader, query.Item1, ds);
                                }
                                foreach (DataTable dt in ds.Tables)
                                {
                                    var dateTimeColumn = dt.Columns["RecordDate"];
                                    int i = 0;
                                    // Rows are collected into a list so the loop below can remove
                                    // from it while iterating a separate copy; afterwards the list
                                    // holds exactly the rows to keep.
                                    var rows = new List<DataRow>();
                                    foreach (DataRow row in dt.Rows)
                                    {
                                        rows.Add(row);
                                    }

                                    foreach (DataRow row in rows.ToList())
                                    {                                        
                                        i++;
                                        // ID is rewritten as a running count of rows in table
                                        // order whenever the table has that column.
                                        if (dt.Columns["ID"] != null)
                                        {
                                            row["ID"] = i;
                                        }
                                        
                                        if (dateTimeColumn != null)
                                        {
                                            var dateTime = (DateTime)row[dateTimeColumn];
                                            // Both bounds are inclusive: with from at midnight and
                                            // to one second before the next period, a record
                                            // stamped exactly at from is kept and one at the next
                                            // midnight is not.
                                            if (dateTime < from || dateTime > to)
                                            {
                                                rows.Remove(row);
                                            }
                                            else
                                            {
                                                if (dt.Columns["Date"] != null)
                                                {
                                                    // Date and Time receive the record's date and time
                                                    // as short strings in the current culture.
                                                    row["Date"] = dateTime.ToShortDateString();
                                                }
                                                if (dt.Columns["Time"] != null)
                                                {
                                                    row["Time"] = dateTime.ToShortTimeString();
                                                }
                                            }
                                        }
                                    }

                                    // Rows missing from the kept list are marked deleted, and
                                    // AcceptChanges then commits those deletions so they do not
                                    // reach the worksheet.
                                    foreach (DataRow row in dt.Rows)
                                    {
                                        if (!rows.Contains(row))
                                        {
                                            row.Delete();
                                        }
                                    }

                                    ds.AcceptChanges();


                                    if (dateTimeColumn != null)
                                    {
                                        // RecordDate is dropped after filtering so it does not
                                        // show as a worksheet column.
                                        dt.Columns.Remove(dateTimeColumn);
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                return ds;
            }
        }
    }
}
