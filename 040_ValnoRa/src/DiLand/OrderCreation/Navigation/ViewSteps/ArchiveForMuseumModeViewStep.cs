/*
 * Exports a finished order to a per-order directory when the kiosk runs in museum mode. Display
 * shows the step only in museum mode, with a non-empty short user id and an existing export
 * directory. OnExecute then writes Order.xml, built by GetOrderXml, and copies each image's
 * original file next to it. GetOrderXml builds an Order element from the order's lines, a fixed
 * set of order attributes, any further attributes from the order's own export node, the template
 * tags and a Payment element. ConvertToInvariantString is used so that values come out the same
 * whatever the UI culture.
 */
using System;
using System.Collections.Generic;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class ArchiveForMuseumModeViewStep : ExecuteRelayJobViewStep
    {
        protected override bool Display()
        {
            OrderViewState orderViewState = ViewNavigator.ViewState;

            // All three conditions must hold for the step to show; the export directory is only
            // tested here, never created.
            return (DiLandApp.Core.Settings.KioskMode == KioskMode.Museum) && (StringUtils.HasContent(orderViewState.Order.MuseumModeShortUserId) && orderViewState.Order.MuseumModeExportOrderDirectory.Exists);
        }

        protected override void OnExecute()
        {
            OrderViewState orderViewState = ViewNavigator.ViewState;
            Order order = orderViewState.Order;

            System.Xml.Linq.XDocument doc = this.GetOrderXml(order);
            FileInfoEx fileToSave = orderViewState.Order.MuseumModeExportOrderDirectory.GetChildFile("Order.xml");

            // Order.xml is written before any image is copied, and both go into the same export
            // directory.
            doc.Save(fileToSave.FullName);

            // Images from every line are copied flat into one directory, each under its
            // OriginalName. Two images with the same original name, even on different lines, map
            // to the same destination file, and the one reached later is copied last.
            foreach (OrderLine line in order.Lines)
            {
                foreach (OrderLineImage img in line.Images)
                {
                    var imgName = img.OriginalName;
                    FileInfoEx destination = orderViewState.Order.MuseumModeExportOrderDirectory.GetChildFile(imgName);
                    FileInfoEx source = img.GetOriginalImageFile();
                    source.CopyTo(destination.FullName, true);
                }
            }
        }

        /// <summary>
        /// Turns a value into text through its TypeDescriptor converter with the invariant culture,
        /// so a decimal 12.5 gives "12.5" even where the UI culture writes "12,5". Null gives an
        /// empty string, which keeps the XAttribute constructor, which rejects null values, from
        /// throwing.
        /// </summary>
        private string ConvertToInvariantString(Object item)
        {
            if (item == null)
            {
                return String.Empty;
            }

            var typeConverter = System.ComponentModel.TypeDescriptor.GetConverter(item.GetType());
            return typeConverter.ConvertToInvariantString(item);
        }


        private System.Xml.Linq.XDocument GetOrderXml(Order order)
        {
            System.Xml.Linq.XElement linesXml = new System.Xml.Linq.XElement("Lines");
            foreach (OrderLine line in order.Lines)
            {
                // Each line adds its own export node, built with an empty file-info list and the
                // same false flag used for the order's node further down.
                System.Xml.Linq.XElement lineXml = line.GetExpNode(new List<ValnoRa.DiLand.Library.Jobs.ExportDataJobFileInfo>(), false);
                // Only lines on a DiLand output profile channel get Sys_Product_Alias. It holds
                // the channel's OriginalProductAlias when that has text, otherwise the product
                // name; an empty alias on a product named "10x15" gives "10x15".
                if (line.OutputProfileChannel is ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand.DiLandOutputProfileChannel)
                {
                    var diLandChannel = (ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLand.DiLandOutputProfileChannel)line.OutputProfileChannel;
                    var productName = String.IsNullOrEmpty(diLandChannel.OriginalProductAlias) ? line.Product.Name : diLandChannel.OriginalProductAlias;

                    lineXml.Add(new System.Xml.Linq.XAttribute("Sys_Product_Alias", productName));
                }

                linesXml.Add(lineXml);
            }


            System.Xml.Linq.XElement orderXml =
                new System.Xml.Linq.XElement("Order",
                    linesXml
                );

            if (StringUtils.HasContent(order.AlviVikOneImageFlexyImageRefId))
            {
                orderXml.SetAttributeValue("AlviVikOneImageFlexyImageRefId", order.AlviVikOneImageFlexyImageRefId);
            }

            // These attributes are added with Add, which throws if the element already has an
            // attribute of that name. Each name in this block must therefore appear once and must
            // not clash with an attribute set earlier on the element.
            orderXml.Add(new System.Xml.Linq.XAttribute("Barcode", this.ConvertToInvariantString(order.Barcode)));
            orderXml.Add(new System.Xml.Linq.XAttribute("BarcodeForSearch", this.ConvertToInvariantString(order.BarcodeForSearch)));
            orderXml.Add(new System.Xml.Linq.XAttribute("UnlockCode", this.ConvertToInvariantString(order.UnlockCode)));
            orderXml.Add(new System.Xml.Linq.XAttribute("ArchiveType", this.ConvertToInvariantString(order.ArchiveType)));
            orderXml.Add(new System.Xml.Linq.XAttribute("PartialMattePaperType", this.ConvertToInvariantString(order.PartialMattePaperType)));
            orderXml.Add(new System.Xml.Linq.XAttribute("Sys_GlobalUniqueId", this.ConvertToInvariantString(order.GlobalUniqueId)));
            orderXml.Add(new System.Xml.Linq.XAttribute("DailyNumber", StringUtils.OrDefault(order.DailyNumber, "")));
            orderXml.Add(new System.Xml.Linq.XAttribute("ExpressShippingMethod", this.ConvertToInvariantString(order.ExpressShippingMethod)));
            orderXml.Add(new System.Xml.Linq.XAttribute("Number", this.ConvertToInvariantString(order.Number)));
            orderXml.Add(new System.Xml.Linq.XAttribute("SuggestedEnvelopeNumber", this.ConvertToInvariantString(order.Number)));
            orderXml.Add(new System.Xml.Linq.XAttribute("OriginalPrice", this.ConvertToInvariantString(order.Price)));
            orderXml.Add(new System.Xml.Linq.XAttribute("OriginalOrderPrice", this.ConvertToInvariantString(order.Price)));
            orderXml.Add(new System.Xml.Linq.XAttribute("EndUserName", this.ConvertToInvariantString(order.EndUserName)));
            orderXml.Add(new System.Xml.Linq.XAttribute("EndUserPhone", this.ConvertToInvariantString(order.EndUserPhone)));
            orderXml.Add(new System.Xml.Linq.XAttribute("EndUserEmail", this.ConvertToInvariantString(order.EndUserEmail)));
            orderXml.Add(new System.Xml.Linq.XAttribute("EndUserCard", this.ConvertToInvariantString(order.EndUserCard)));
            orderXml.Add(new System.Xml.Linq.XAttribute("EndUserRoomNumber", this.ConvertToInvariantString(order.EndUserRoomNumber)));
            orderXml.Add(new System.Xml.Linq.XAttribute("MediaInput", this.ConvertToInvariantString(order.MediaInput)));
            orderXml.Add(new System.Xml.Linq.XAttribute("IsDemo", this.ConvertToInvariantString(order.IsDemo)));
            orderXml.Add(new System.Xml.Linq.XAttribute("IncludeIndexPrints", this.ConvertToInvariantString(order.IncludeIndexPrints)));
            orderXml.Add(new System.Xml.Linq.XAttribute("PhotoSource", this.ConvertToInvariantString(order.PhotoSource)));
            // These attributes are always added; a null value ends up as an empty string.
            orderXml.Add(new System.Xml.Linq.XAttribute("OperatorCode", this.ConvertToInvariantString(StringUtils.OrDefault(order.OperatorCode,""))));
            orderXml.Add(new System.Xml.Linq.XAttribute("OperatorName", this.ConvertToInvariantString(StringUtils.OrDefault(order.OperatorName,""))));
            orderXml.Add(new System.Xml.Linq.XAttribute("PaymentStatus", this.ConvertToInvariantString(order.PaymentStatus)));
            orderXml.Add(new System.Xml.Linq.XAttribute("PartialPaymentAmount", this.ConvertToInvariantString(order.PartialPaymentAmount)));
            orderXml.Add(new System.Xml.Linq.XAttribute("Tags", this.ConvertToInvariantString(StringUtils.OrDefault(order.Tags, ""))));
            orderXml.Add(new System.Xml.Linq.XAttribute("Notes", this.ConvertToInvariantString(StringUtils.OrDefault(order.Notes, ""))));
            orderXml.Add(new System.Xml.Linq.XAttribute("PayWithCreditCardOnSLServer", this.ConvertToInvariantString(order.PayWithCreditCardOnSLServer)));
            
            // SetAttributeValue replaces an existing attribute and leaves it out when the value is
            // null, so these passport fields appear only when non-null. Source is always the
            // literal "DiLand".
            orderXml.SetAttributeValue("ANTS", order.ANTS);
            orderXml.SetAttributeValue("UKePassport", order.UKePassport);
            orderXml.SetAttributeValue("SendPassportPhotosViaEmail", order.SendPassportPhotosViaEmail);
            orderXml.SetAttributeValue("SendPassportPhotosViaEmailPassword", order.SendPassportPhotosViaEmailPassword);
            orderXml.SetAttributeValue("Source", "DiLand");
            
            if (StringUtils.HasContent(order.AlviVikOneImageFlexyImageRefId))
            {
                orderXml.SetAttributeValue("AlviVikOneImageFlexyImageRefId", order.AlviVikOneImageFlexyImageRefId);
            }

            // Attributes from the order's own export node only fill gaps, and a name already
            // written above keeps its value. If that node carries Barcode plus one other name,
            // only the other one is added.
            foreach (var attr in order.GetExpNode(new System.Collections.Generic.List<ValnoRa.DiLand.Library.Jobs.ExportDataJobFileInfo>(), false).Attributes())
            {
                if (orderXml.Attribute(attr.Name.ToString()) == null)
                {
                    orderXml.SetAttributeValue(attr.Name.ToString(), attr.Value);
                }
            }

            // Template tags become attributes of a Data element. That element's serialized XML
            // text is stored in the single TemplateTags attribute, so the markup appears escaped
            // inside Order.xml.
            var templateTags = new System.Xml.Linq.XElement("Data");

            foreach (var tag in order.GetTemplateTags())
            {
                ValnoRa.Base.Utils.XLinqUtils.SetAttributeConvertedValue(templateTags, tag.Key, tag.Value);
            }

            orderXml.SetAttributeValue("TemplateTags", templateTags.ToString());

            // The Payment element is always added but stays empty unless the order is confirmed by
            // credit card. In that case it carries the two payment values from the view state, the
            // order price as TotalAmount, the VAT amount as Tax, and the ISO currency symbol of
            // the machine's current region.
            System.Xml.Linq.XElement paymentNotification = new System.Xml.Linq.XElement("Payment");

            if (this.ViewNavigator.ViewState.GetOrderConfirmationMode() == OrderConfirmationMode.ByCreditCard)
            {
                paymentNotification.Add(new System.Xml.Linq.XAttribute("PaidByCreditCard", this.ViewNavigator.ViewState.PaidByCreditCard));
                paymentNotification.Add(new System.Xml.Linq.XAttribute("StripePaymentType", this.ViewNavigator.ViewState.StripePaymentType));

                paymentNotification.Add(new System.Xml.Linq.XElement("TotalAmount", order.Price));
                paymentNotification.Add(new System.Xml.Linq.XElement("Tax", order.VatAmount));
                paymentNotification.Add(new System.Xml.Linq.XElement("Currency", System.Globalization.RegionInfo.CurrentRegion.ISOCurrencySymbol));
            }

            orderXml.Add(paymentNotification);

            return new System.Xml.Linq.XDocument(orderXml);
        }
    }
}
