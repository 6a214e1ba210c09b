/*
 * Turns each image of an order line into an OrderPage, numbering positions from 0 in the order
 * GetImages returns them. Each page's layout is a XAML string: either a plain image control sized
 * from the crop or the image, or the element built by the image's product frame. Pages are created
 * in the order line's own session and added to its Pages collection; nothing is committed here.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Controls;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class PreparePrintProductOrderPagesJob : Job
    {
        private readonly OrderLine orderLine;

        /// <summary>
        /// The logger is set here for this job instance.
        /// </summary>
        public PreparePrintProductOrderPagesJob(OrderLine orderLine)
        {
            this.orderLine = orderLine;
            this.Logger = ValnoRa.Base.Logging.LogManager.GetLogger(this);
        }

        protected override void OnExecute()
        {
            Session uow = orderLine.Session;
            // Zero-based page position; each image adds one.
            int posizione = 0;

            foreach (var orderLineImage in orderLine.GetImages())
            {
                UIElement element = null;

                // Images without a frame get a standalone control with a fresh random ItemId.
                // Cropping fills and clips (UniformToFill), while other images fit whole
                // (Uniform).
                if (orderLineImage.ProductFrame == null)
                {
                    element = new PageImageControl()
                             {
                                ItemId = Guid.NewGuid().ToString(),
                                ImageRefId = Convert.ToString(orderLineImage.GlobalUniqueId),
                                Stretch = orderLineImage.ApplyCrop ? Stretch.UniformToFill : Stretch.Uniform,
                                SuggestedImageWidth = orderLineImage.CropWidth != 0 ? orderLineImage.CropWidth : orderLineImage.Width,
                                SuggestedImageHeight = orderLineImage.CropHeight != 0 ? orderLineImage.CropHeight : orderLineImage.Height
                             };
                }
                else
                {
                    element = orderLineImage.ProductFrame.GetUIElement(orderLineImage);
                }

                // The name keeps its stem and changes to .jpg, so "IMG_01.png" becomes
                // "IMG_01.jpg". Cropped images get a zero margin.
                OrderPage page = new OrderPage(uow)
                                 {
                                    FileName = Path.ChangeExtension(orderLineImage.Name, ".jpg"),
                                    Layout = XamlUtils.ConvertObjectToString(element),
                                    UniformToFill = orderLineImage.ApplyCrop,
                                    Position = posizione,
                                    Texts = orderLineImage.Texts,
                                    PrintDateStamp = orderLineImage.PrintDateStamp,
                                    RawLayers = orderLineImage.RawLayers,
                                    PercMargin = orderLineImage.ApplyCrop ? 0 : orderLineImage.PercMargin,
                                    SingleOrderLineImageKeyInThisPage = orderLineImage.FlexyImageRefId,
                                    Quantity = orderLineImage.Quantity,
                                 };

                orderLine.Pages.Add(page);

                posizione++;
            }
        }
    }
}
