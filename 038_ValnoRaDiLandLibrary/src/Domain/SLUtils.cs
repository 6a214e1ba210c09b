/*
 * Turns an Excel workbook into an SLProductContainer. GetDataSet loads each worksheet into a
 * DataTable of display-text strings, using the first row as column names. ReadProducts walks one
 * sheet's rows in order and keeps the current product and item as state, so follow-up rows add
 * price tiers, options or names. ReadProductContainer runs it on every sheet except Categories,
 * then builds the category tree. GetValue turns a named cell into a typed value or a default.
 */
using ValnoRa.Base;
using System;
using System.Collections.Generic;
using ValnoRa.DiLand.Library.Domain;
using OfficeOpenXml;
using System.IO;
using System.Linq;
using System.Data;
using System.ComponentModel;

namespace ValnoRa.DiLand.Library.Domain
{
    public static class SLUtils
    {
        /// <summary>
        /// The workbook needs a sheet named Categories, because its Rows are enumerated without a
        /// null check. Products are read first, sheet by sheet in workbook order.
        /// </summary>
        public static SLProductContainer ReadProductContainer(string file)
        {
            SLProductContainer container = new SLProductContainer();
            var categories = new List<SLProductCategory>();

            // Leggo l'excel.
            DataSet results = GetDataSet(file);
            DataTable tableCategories = results.Tables["Categories"];

            // Aggiungo i prodotti
            foreach (DataTable sheet in results.Tables)
            {
                // The categories sheet is excluded by reference, so every other sheet, even an
                // empty one, is parsed as a lab whose name becomes each product's Lab.
                if (object.ReferenceEquals(sheet, tableCategories)) continue;
                container.Products.AddRange(ReadProducts(results, sheet.TableName));
            }

            // Leggo le categorie.
            foreach (DataRow rowProd in tableCategories.Rows)
            {
                SLProductCategory category = new SLProductCategory();
                category.Id = GetValue(rowProd, "ID", string.Empty);
                category.NameEn = GetValue(rowProd, "NameEn", string.Empty);
                category.NameIt = GetValue(rowProd, "NameIt", string.Empty);
                category.NameDe = GetValue(rowProd, "NameDe", string.Empty);
                category.NameTr = GetValue(rowProd, "NameTr", string.Empty);
                category.NameFr = GetValue(rowProd, "NameFr", string.Empty);
                category.NameNl = GetValue(rowProd, "NameNl", string.Empty);
                category.Icon = GetValue(rowProd, "Icon", string.Empty);
                if (StringUtils.HasContent(category.Icon))
                {
                    container.IconsOfCategories.Add(category.Icon);
                }
                var parent = GetValue<string>(rowProd, "Parent", string.Empty);

                categories.Add(category); // Classifica a 1 livello
                if (string.IsNullOrEmpty(parent))
                {
                    container.Categories.Add(category);
                }
                // Ci metto anche quella padre.
                else
                {
                    // Only rows already read are searched, so a parent must appear above its
                    // children. A child whose Parent matches no earlier ID ends up in neither the
                    // roots nor any Children list. When IDs repeat, the first one found wins.
                    var parentCategory = categories.FirstOrDefault(x => x.Id == parent);
                    if (parentCategory != null)
                    {
                        parentCategory.Children.Add(category);
                    }
                }
            }

            return container;
        }

        /// <summary>
        /// Each worksheet becomes a table named after the sheet. Cells are stored as their
        /// formatted Text, so every column holds strings and typing is left to GetValue.
        /// </summary>
        private static DataSet GetDataSet(string path)
        {
            DataSet d = new DataSet();
            using (ExcelPackage pkg = new ExcelPackage())
            {
                using (FileStream stream = System.IO.File.OpenRead(path))
                {
                    pkg.Load(stream);
                }
                foreach (ExcelWorksheet sh in pkg.Workbook.Worksheets)
                {
                    DataTable tbl = new DataTable();
                    tbl.TableName = sh.Name;
                    bool hasHeader = true;
                    // An empty worksheet has a null Dimension and is kept as an empty table. Two header cells
                    // with the same text make Columns.Add throw.
                    if (sh.Dimension == null)
                    {
                        d.Tables.Add(tbl);
                        continue;
                    }
                    // Headers start at column 1 rather than at the used range's start, so
                    // worksheet column n maps to table column n-1, as the row loop assumes.
                    foreach (var firstRowCell in sh.Cells[1, 1, 1, sh.Dimension.End.Column])
                    {
                        tbl.Columns.Add(hasHeader ? firstRowCell.Text : string.Format("Column {0}", firstRowCell.Start.Column));
                    }
                    var startRow = hasHeader ? 2 : 1;
                    for (int rowNum = startRow; rowNum <= sh.Dimension.End.Row; rowNum++)
                    {
                        var wsRow = sh.Cells[rowNum, 1, rowNum, sh.Dimension.End.Column];
                        DataRow row = tbl.NewRow();
                        foreach (var cell in wsRow)
                        {
                            row[cell.Start.Column - 1] = cell.Text;
                        }
                        tbl.Rows.Add(row);
                    }
                    d.Tables.Add(tbl);
                }
            }
            return d;
        }

        /// <summary>
        /// Returns defaultValue when the column is absent, the cell is null or DBNull, or
        /// conversion throws. Otherwise the text goes through T's TypeDescriptor converter. For
        /// example, GetValue(dr, "Dpi", 300d) yields 300 both on a sheet without a Dpi column and
        /// on a cell reading "abc".
        /// </summary>
        private static T GetValue<T>(DataRow dr, string field, T defaultValue)
        {
            var column = dr.Table.Columns[field];
            if (column == null) return defaultValue;
            var result = dr[column];
            if (result == null) return defaultValue;
            if (result == DBNull.Value) return defaultValue;
            if (result == (object)string.Empty) return defaultValue;
            var conv = TypeDescriptor.GetConverter(typeof(T));
            try
            {
                return (T)conv.ConvertFromString(result.ToString());
            }
            catch
            {
                return defaultValue;
            }
        }

        /// <summary>
        /// A row opens a new product when none exists yet or its Height is above 0. Later rows
        /// attach to that product. Example: rows (ID P1, Height 10, Price 5), (FromQuantity 10,
        /// Price 4) and (Code A) give product P1 with tiers 1→5 and 10→4 and an option A of Type
        /// size.
        /// </summary>
        private static List<SLProduct> ReadProducts(DataSet ds, string lab)
        {
            List<SLProduct> products = new List<SLProduct>();
            var table = ds.Tables[lab];
            // currentItem is the current product or, after an option row, that option, and it
            // receives the name and icon columns of following rows.
            SLProduct currentProduct = null;
            SLItem currentItem = null;
            foreach (DataRow dr in table.Rows)
            {
                try
                {
                    string prefix = GetValue(dr, "CodePrefix", string.Empty);
                    // The concatenation is never null: code is empty only when both prefix and Code
                    // are empty. A prefix alone still produces a code.
                    string code = prefix + GetValue<string>(dr, "Code", null);
                    double height = GetValue(dr, "Height", 0d);
                    int fromQuantity = (int)GetValue<double>(dr, "FromQuantity", 0d);
                    string nameEn = GetValue<string>(dr, "NameEn", string.Empty);
                    string nameDe = GetValue<string>(dr, "NameDe", string.Empty);
                    if (StringUtils.IsNullOrEmpty(code)
                        && StringUtils.IsNullOrEmpty(nameEn)
                        && StringUtils.IsNullOrEmpty(nameDe)
                        && fromQuantity == 0)
                    {
                        // Metto il continue dopo aver calcolato le variabili
                        // dei campi saltati da FileMaker Pro.
                        continue;
                    }
                    decimal price = GetValue(dr, "Price", 0m);

                    // The first non-blank row always opens a product, even without a Height, so
                    // tiers and options always have a product to attach to.
                    if (currentProduct == null || height > 0)
                    {
                        currentProduct = new SLProduct();
                        currentProduct.Lab = lab;
                        products.Add(currentProduct);
                        currentItem = currentProduct;
                        currentProduct.Id = GetValue(dr, "ID", string.Empty);
                        if (StringUtils.IsNullOrEmpty(currentProduct.Id))
                        {
                            // A product row without an ID aborts the whole read, because the
                            // exception propagates out of ReadProductContainer.
                            throw new ApplicationException("ID deve essere specificato!");
                        }
                        // Only the first letter counts after lowercasing, so "Portrait" or "P"
                        // gives Portrait. Any other text leaves Orientation at its default value.
                        string orientation = GetValue(dr, "Orientation", string.Empty).ToLower(System.Globalization.CultureInfo.InvariantCulture);
                        if (orientation.StartsWith("p"))
                        {
                            currentProduct.Orientation = SLProductOrientation.Portrait;
                        }
                        else if (orientation.StartsWith("l"))
                        {
                            currentProduct.Orientation = SLProductOrientation.Landscape;
                        }
                        currentProduct.Height = GetValue(dr, "Height", 0d);
                        currentProduct.MinWidth = GetValue(dr, "MinWidth", 0d);
                        currentProduct.MaxWidth = GetValue(dr, "MaxWidth", 0d);
                        // Dpi and Images are read as doubles and truncated to int. They default to
                        // 300 and 1 when the cell is blank or does not parse.
                        currentProduct.Dpi = (int)GetValue(dr, "Dpi", 300d);
                        currentProduct.Type = GetValue(dr, "Type", "gift");
                        currentProduct.Code = code;
                        currentProduct.Images = (int)GetValue(dr, "Images", 1d);
                        currentProduct.CanvasBorder = GetValue(dr, "CanvasBorder", 0d);
                        currentProduct.Category = GetValue(dr, "Category", String.Empty);
                        currentProduct.Frames = GetValue<string>(dr, "Frames", null);
                        currentProduct.PreviewImage = GetValue<string>(dr, "PreviewImage", null);
                        currentProduct.ImagePositionOpacityMask = GetValue<string>(dr, "ImagePositionOpacityMask", null);
                        currentProduct.PreviewOverlay = GetValue<string>(dr, "PreviewOverlay", null);
                        // A fresh list replaces the initialized one, and the row's own Price
                        // becomes the tier for quantity 1. A blank Price gives 0.
                        currentProduct.Prices = new List<SLProductPrice>();
                        currentProduct.Prices.Add(new SLProductPrice()
                        {
                            FromQuantity = 1,
                            Price = price
                        });
                        currentProduct.VatRate = GetValue(dr, "VatRate", 0m);
                        currentProduct.EnvelopeGroup = GetValue(dr, "EnvelopeGroup", string.Empty);
                        currentProduct.Format = GetValue(dr, "Format", string.Empty);
                        currentProduct.IDPhotoCardGraphics = GetValue(dr, "Psd", string.Empty);
                        currentProduct.SafeMargin = GetValue(dr, "SafeMargin", 0d);
                        currentProduct.BindingAreaRect = GetValue(dr, "BindingAreaRect", string.Empty);
                        currentProduct.SpineSize = GetValue(dr, "SpineSize", 0d);
                        currentProduct.SpineTextSize = GetValue(dr, "SpineTextSize", 0d);
                        currentProduct.BarcodeAreaRect = GetValue(dr, "BarcodeAreaRect", string.Empty);
                        currentProduct.ImagesSizes = GetValue(dr, "ImagesSizes", string.Empty);
                    }
                    else
                    {
                        // Tier rows end here and never touch names. A FromQuantity of exactly 1 is
                        // not a tier, so that row falls through like a name row.
                        if (fromQuantity > 1)
                        {
                            currentProduct.Prices.Add(new SLProductPrice()
                            {
                                FromQuantity = fromQuantity,
                                Price = price
                            });
                            continue;
                        }

                        if (!StringUtils.IsNullOrEmpty(code))
                        {
                            // An option needs a Height of exactly 0. Its Type defaults to size,
                            // whereas a product's defaults to gift.
                            if (height == 0)
                            {
                                var option = new SLProductOption();
                                option.Code = code;
                                option.Type = GetValue(dr, "Type", "size");
                                currentProduct.Options.Add(option);
                                currentItem = option;
                            }
                        }
                    }
                    // Dati del prodotto e' cambiato o aggiunta delle opzioni.
                    currentItem.NameEn = GetValue(dr, "NameEn", string.Empty);
                    // Every row reaching this point overwrites all names and the Icon of
                    // currentItem, so a blank cell clears a value that an earlier row set on the
                    // same item.
                    currentItem.NameIt = GetValue(dr, "NameIt", string.Empty);
                    currentItem.NameDe = GetValue(dr, "NameDe", string.Empty);
                    currentItem.NameTr = GetValue(dr, "NameTr", string.Empty);
                    currentItem.NameFr = GetValue(dr, "NameFr", string.Empty);
                    currentItem.NameNl = GetValue(dr, "NameNl", string.Empty);
                    currentItem.Icon = GetValue(dr, "Icon", string.Empty);

                }
                catch (Exception)
                {
                    throw;
                }
            }
            return products;
        }
    }
}
