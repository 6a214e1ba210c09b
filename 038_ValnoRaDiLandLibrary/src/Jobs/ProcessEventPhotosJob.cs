/*
 * Turns a selection of event photos into a single order and processes it inside a new unit of
 * work. Each photo is reloaded into that unit of work by Oid. It goes to the order line of its
 * product, which is the fixed product when one is given and otherwise the photo's own. It is added
 * as a prepared or original image, carrying the print size from the passed-in object.
 * order.Process runs before CommitChanges, so both are saved in the same commit.
 */
using System.Collections.Generic;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Logging;
using System.Linq;
using System.Windows;
using Rebex.Net;
using DevExpress.Xpo;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.Base;
using ValnoRa.DiLand.Library.Helpers;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class ProcessEventPhotosJob : Job
    {
        private readonly bool applyCrop;
        private readonly bool isDemo;
        private readonly ICollection<EventPhoto> photos;
        private readonly bool printPreparedPhoto;
        private readonly Product product;

        public ProcessEventPhotosJob(ICollection<EventPhoto> photos, Product product, bool printPreparedPhoto, bool applyCrop, bool isDemo)
        {
            this.photos = photos;
            this.product = product;
            this.printPreparedPhoto = printPreparedPhoto;
            this.applyCrop = applyCrop;
            this.isDemo = isDemo;
        }

        public string IndexPrintTitle { get; set; }

        public override bool ProgressSupported
        {
            get { return false; }
        }

        protected override void OnExecute()
        {
            // Photos and product come from another session and are reloaded by Oid, because XPO
            // does not link objects that belong to different sessions.
            using (var unitOfWork = new UnitOfWork())
            {
                // The number comes from DomainHelper and the price list from the default in
                // settings. IndexPrintTitle is stored as is, and also, passed through Purge, as
                // the end user name.
                var order = new Order(unitOfWork)
                                {
                                    PhotoSource = PhotoSource.EventsPhotos,
                                    Number = DomainHelper.GenerateNewOrderNumber(),
                                    EndUserName = IndexPrintTitle.Purge(),
                                    PriceList = Settings.GetSettings(unitOfWork).DefaultPriceList,
                                    IsDemo = isDemo,
                                    IndexPrintTitle = IndexPrintTitle
                                    
                                };
                var currentIndex = 0;
                foreach (var item in photos)
                {
                    var photo = unitOfWork.GetObjectByKey<EventPhoto>(item.Oid);

                    Product thisSessionProduct = null;

                    if (product != null)
                    {
                        thisSessionProduct = unitOfWork.GetObjectByKey<Product>(product.Oid);
                    } else
                    {
                        thisSessionProduct = photo.Product;
                    }

                    // There is one line per product: the first photo of a product creates the
                    // line, and later photos reuse it.
                    var line = order.Lines.SingleOrDefault(x => x.Product == thisSessionProduct);
                    if (line == null)
                    {
                        line = new OrderLine(unitOfWork)
                                   {
                                       Product = thisSessionProduct,
                                       OutputProfileChannel = thisSessionProduct.DefaultOutputProfileChannel
                                   };
                        order.Lines.Add(line);
                    }
                    EventPhotoOrderLineImage image = null;
                    if (printPreparedPhoto)
                    {
                        image = new PreparedEventPhotoOrderLineImage(unitOfWork);
                    } else
                    {
                        image = new OriginalEventPhotoOrderLineImage(unitOfWork);
                    }
                    image.EventPhoto = photo;
                    // The print size is read from the caller's item, not from the reloaded photo.
                    image.Width = item.FinalPrintWidth;
                    image.Height = item.FinalPrintHeight;
                    image.Quantity = 1;
                    // Position counts across the whole order, not per line. Example: photos of
                    // products A, B and A with no fixed product give line A positions 0 and 2, and
                    // line B position 1.
                    image.Position = currentIndex;
                    image.ApplyCrop = applyCrop;
                    line.Images.Add(image);
                    currentIndex++;
                }
                order.Process();
                unitOfWork.CommitChanges();
            }
        }
    }
}
