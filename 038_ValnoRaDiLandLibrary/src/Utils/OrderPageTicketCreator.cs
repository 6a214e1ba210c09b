/*
 * Builds a printable WPF receipt for an order from a XAML ticket template. GetResult loads the
 * template grid, hides VAT cells when the order has no VAT, and sets the grid in a white canvas of
 * the channel size inside a Viewbox. It then fills named PART_ text blocks from the parameters and
 * the order, and adds one row per order line summary to an optional PART_Grid. Fee columns with no
 * positive values are collapsed. Last, text keys are replaced from a Texts.txt file next to the
 * template. SetText never overwrites filled text, so text already in the template, or set earlier,
 * wins over later values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Xml.Linq;
using DevExpress.Xpo;

using ValnoRa.Base;
using ValnoRa.Base.Configuration;
using ValnoRa.Base.IO;

using ValnoRa.DiLand.Library.Components;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Utils
{
    /// <summary>
    /// Holds the inputs for one receipt. Every GetResult call reads the template file again and
    /// returns a new element tree.
    /// </summary>
    internal class OrderPageTicketCreator
    {
        /// <summary>
        /// Both the canvas and the template grid take this width and height; the Viewbox then
        /// scales that fixed size.
        /// </summary>
        private readonly Size channelSize;
        private readonly Order order;
        private readonly ReceiptParameters parameters;
        /// <summary>
        /// Passed to order line summaries, and tried first by Translate before en and it.
        /// </summary>
        private readonly string receiptLanguage;
        /// <summary>
        /// Besides the template itself, its parent folder is where Translate looks for Texts.txt.
        /// </summary>
        private readonly FileInfoEx ticketXamlFile;

        public OrderPageTicketCreator(Order order, string ticketXamlFile, Size channelSize,
                                      ReceiptParameters parameters, string receiptLanguage)
        {
            this.order = order;
            this.ticketXamlFile = new FileInfoEx(ticketXamlFile);
            this.channelSize = channelSize;
            this.parameters = parameters;
            this.receiptLanguage = receiptLanguage;
        }

        /// <summary>
        /// The template root must be a Grid. With any other root, the as cast yields null and the
        /// later grid.Width assignment throws.
        /// </summary>
        public FrameworkElement GetResult()
        {
            using (System.IO.FileStream fs = System.IO.File.OpenRead(ticketXamlFile.FullName))
            {
                Grid grid = XamlReader.Load(fs) as Grid;
                foreach (TextBlock cell in WindowsUtils.GetVisualChildren<TextBlock>(grid))
                {
                    // A cell opts into hiding through a Tag string containing VatVisibility. With
                    // VatAmount exactly 0 such a cell collapses; any nonzero VAT, even a negative
                    // one, keeps it visible.
                    string tag = cell.Tag as string;
                    if (tag != null && order.VatAmount == 0 && tag.Contains("VatVisibility"))
                    {
                        cell.Visibility = Visibility.Collapsed;
                    }
                }

                var imageBorderCanvas = new Canvas
                    {
                        Width = channelSize.Width,
                        Height = channelSize.Height,
                        Background = Brushes.White
                    };
                imageBorderCanvas.Children.Add(grid);

                // The Viewbox scales the fixed-size canvas to whatever space the caller gives the
                // returned element.
                var viewbox = new Viewbox { Child = imageBorderCanvas };
                grid.Width = channelSize.Width;
                grid.Height = channelSize.Height;

                // Order matters: SetText never overwrites, so these fields take precedence over
                // receipt element attributes of the same PART_ name set further down.
                SetText(grid, "PART_Title", parameters.Title);
                SetText(grid, "PART_Line1", parameters.DescriptionLine1);
                SetText(grid, "PART_Line2", parameters.DescriptionLine2);
                // The order's receipt message is passed ahead of parameters.Message. An empty
                // string is the final default.
                SetText(grid, "PART_Message", StringUtils.OrDefault(
                    StringUtils.FirstValidOrDefault(order.GetMessageOnReceipt(), parameters.Message), ""));
                SetText(grid, "PART_Footer", parameters.Footer);
                SetText(grid, "PART_EndUserName", order.EndUserName);
                // Date and order number use the current culture's default formats. Prices use the
                // current culture's "C" currency format.
                SetText(grid, "PART_Date", order.Date.ToString());
                SetText(grid, "PART_Order", order.Number.ToString());
                SetText(grid, "PART_NumberOrEnvelope", order.NumberOrEnvelope);
                SetText(grid, "PART_EndUserPhone", order.EndUserPhone);
                SetText(grid, "PART_TotalPrice", order.Price.ToString("C"));
                SetText(grid, "PART_PriceWithoutVat", order.PriceWithoutVat.ToString("C"));
                SetText(grid, "PART_VatAmount", order.VatAmount.ToString("C"));
                // Parts are joined with single spaces, and an empty part keeps its separator. For
                // example "A", "", "B" joins to "A  B" with two spaces.
                SetText(grid, "PART_ShippingAddressSingleLine",
                    string.Join(" ",
                                StringUtils.OrDefault(order.EndUserAddressLine1, ""),
                                StringUtils.OrDefault(order.EndUserAddressLine2, ""),
                                StringUtils.OrDefault(order.EndUserPostCode, ""),
                                StringUtils.OrDefault(order.EndUserCity, ""),
                                StringUtils.OrDefault(order.EndUserCounty, ""),
                                StringUtils.OrDefault(order.EndUserCountryCode, "")));

                // The receipt element is always built in English, whatever receiptLanguage is.
                // Each root attribute X fills PART_X, unless a block of that name was already
                // filled; XElement.Parse throws on malformed XML.
                string r = order.ToReceiptElement("en");
                foreach (XAttribute attribute in XElement.Parse(r).Attributes())
                {
                    SetText(grid, "PART_" + attribute.Name, attribute.Value);
                }
                // Line items are added only when the template defines PART_Grid. Without it, the
                // row and column logic below is skipped.
                var g = grid.FindName("PART_Grid") as Grid;
                if (g != null)
                {
                    var hasFixFees = false;
                    var hasShippingCosts = false;
                    // A positive service fee is added as one final single-quantity row, after all
                    // envelope lines.
                    decimal serviceFee = order.GetServiceFee();

                    foreach (OrderEnvelope envelope in order.Envelopes)
                    {
                        // Only envelopes that report receipt lines, and within them only lines
                        // flagged IsReceiptLine, produce rows. A single line may expand into
                        // several summaries, one row each.
                        if (envelope.HasReceiptLines())
                        {
                            foreach (OrderLine l in envelope.OrderLinesInThisEnvelope)
                            {
                                if (l.IsReceiptLine)
                                {
                                    ICollection<OrderLineSummary> orderLineSummary =
                                        l.GetOrderLineSummary(receiptLanguage);
                                    foreach (OrderLineSummary z in orderLineSummary)
                                    {
                                        // These flags record whether any summary had a positive
                                        // fix fee or shipping cost. They decide below whether
                                        // those columns stay visible.
                                        hasFixFees = hasFixFees || (z.FixFee > 0);
                                        string description = z.Description;
                                        if (z.Product != null)
                                        {
                                            // The product's IxvonoCategory is prefixed with a
                                            // space. If the category is empty, " Prints" comes out
                                            // of Trim as "Prints".
                                            description = z.Product.IxvonoCategory + " " + z.Description;
                                        }
                                        hasShippingCosts = hasShippingCosts || (z.ShippingCost > 0);
                                        AddRow(g, envelope.Number, description.Trim(), z.Quantity.ToString(),
                                               z.UnitPrice.ToString("C"), z.FixFee.ToString("C"),
                                               z.ShippingCost.ToString("C"), z.Price.ToString("C"));
                                    }
                                }
                            }
                        }
                    }
                    if (serviceFee > 0)
                    {
                        // The service row has no envelope and uses the key S_Service as
                        // description, which Translate can replace from Texts.txt.
                        AddRow(g, string.Empty, "S_Service", "1", serviceFee.ToString("C"),
                               0.ToString("C"), 0.ToString("C"), serviceFee.ToString("C"));
                    }

                    // A column gets width 0 only if the template has it and no summary had a
                    // positive value for it; otherwise it keeps its template width.
                    var z4 = grid.FindName("PART_FixFeeColumn") as ColumnDefinition;
                    if (z4 != null)
                    {
                        if (!hasFixFees)
                        {
                            z4.Width = new GridLength(0);
                        }
                    }
                    var z5 = grid.FindName("PART_ShippingCostColumn") as ColumnDefinition;
                    if (z5 != null)
                    {
                        if (!hasShippingCosts)
                        {
                            z5.Width = new GridLength(0);
                        }
                    }
                }

                // Translation runs last, so it also reaches the added rows and the values filled
                // in from the order.
                Translate(viewbox);

                return viewbox;
            }
        }

        /// <summary>
        /// Adds the row definition before its cells, because AddTextBlock places each cell in the
        /// last row. The seven cells use fixed column indices 0 to 6, with the numeric ones
        /// right-aligned, so PART_Grid needs seven columns to keep them apart.
        /// </summary>
        private void AddRow(Grid g, string envelope, string description, string quantity, string unitPrice,
                            string fixFee, string shippingCost, string price)
        {
            g.RowDefinitions.Add(new RowDefinition());
            AddTextBlock(envelope, g, 0, false, Brushes.Pink);
            AddTextBlock(description, g, 1, false, Brushes.Orange);
            AddTextBlock(quantity, g, 2, true, Brushes.Azure);
            AddTextBlock(unitPrice, g, 3, true, Brushes.LightCyan);
            AddTextBlock(fixFee, g, 4, true, Brushes.Green);
            AddTextBlock(shippingCost, g, 5, true, Brushes.Yellow);
            AddTextBlock(price, g, 6, true, Brushes.Red);
        }

        /// <summary>
        /// Places the cell in the newest row, index RowDefinitions.Count - 1, and wraps it at 240
        /// units wide. The template must define RowCellStyle, because FindResource throws when the
        /// key is missing.
        /// </summary>
        private void AddTextBlock(string text, Grid g, int column, bool right, Brush cellBackground)
        {
            var r = new TextBlock {Text = text};
            r.Style = g.FindResource("RowCellStyle") as Style;
            r.MaxWidth = 240;
            r.TextWrapping = TextWrapping.Wrap;
            r.TextAlignment = TextAlignment.Left;
            r.HorizontalAlignment = HorizontalAlignment.Left;
            if (right)
            {
                r.TextAlignment = TextAlignment.Right;
                r.HorizontalAlignment = HorizontalAlignment.Right;
            }
            r.SetValue(Grid.RowProperty, g.RowDefinitions.Count - 1);
            r.SetValue(Grid.ColumnProperty, column);
            g.Children.Add(r);
        }

        /// <summary>
        /// Writes only to a TextBlock found by that name whose text is still null or empty. Missing
        /// names and elements that are not TextBlocks are ignored, so the first value given for a
        /// name sticks.
        /// </summary>
        private void SetText(FrameworkElement control, string name, string text)
        {
            var r = control.FindName(name) as TextBlock;
            if (r != null)
            {
                if (StringUtils.IsNullOrEmpty(r.Text))
                {
                    r.Text = text;
                }
            }
        }

        /// <summary>
        /// Does nothing when Texts.txt is absent from the template's folder. Otherwise the
        /// languages run in order receiptLanguage, en, it, skipping an empty receiptLanguage. Each
        /// pass works on text the previous pass already replaced, so a key missing for the receipt
        /// language can still be filled from en or it.
        /// </summary>
        private void Translate(FrameworkElement element)
        {
            FileInfoEx texts = ticketXamlFile.Parent.GetChildFile("Texts.txt");
            if (texts != null && texts.Exists)
            {
                var props = new Props(texts.FullName);
                foreach (string language in new[]
                    {receiptLanguage, "en", "it"})
                {
                    if (!string.IsNullOrEmpty(language))
                    {
                        foreach (TextBlock textBlock in WindowsUtils.GetVisualChildren<TextBlock>(element))
                        {
                            // Longer keys are replaced first, so a key like S_Service_Fee is
                            // matched whole before the shorter S_Service could replace part of it.
                            foreach (var keyValue in
                                props.GetProperties(language).OrderByDescending(x => x.Key.Length))
                            {
                                if (!string.IsNullOrEmpty(textBlock.Text))
                                {
                                    textBlock.Text = textBlock.Text.Replace(keyValue.Key, keyValue.Value);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
