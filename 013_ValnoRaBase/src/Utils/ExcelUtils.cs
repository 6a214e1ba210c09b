namespace ValnoRa.Base.Utils {
	using System.Data;
	using System.IO;
	using OfficeOpenXml;

	public static class ExcelUtils {
		/// <summary>
		/// Reads every sheet of a workbook into a table of the same name; the first row gives the
		/// column names and each row after it one data row, as cell text.
		/// </summary>
		public static DataSet GetDataSet(string path) {
			var dataSet = new DataSet();
			using (var package = new ExcelPackage(new FileInfo(path))) {
				foreach (var sheet in package.Workbook.Worksheets) {
					var table = dataSet.Tables.Add(sheet.Name);
					if (sheet.Dimension == null) {
						continue;
					}
					var columns = sheet.Dimension.End.Column;
					for (int c = 1; c <= columns; c++) {
						table.Columns.Add(sheet.Cells[1, c].Text);
					}
					for (int r = 2; r <= sheet.Dimension.End.Row; r++) {
						var row = table.NewRow();
						for (int c = 1; c <= columns; c++) {
							row[c - 1] = sheet.Cells[r, c].Text;
						}
						table.Rows.Add(row);
					}
				}
			}
			return dataSet;
		}
	}
}
