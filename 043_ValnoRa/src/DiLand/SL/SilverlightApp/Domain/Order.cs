using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.SL.ServerInterface;

namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    /// <summary>
    /// An order: its photos and compositions, kept in Order.xml inside its own folder under the
    /// orders directory. Products, compositions and photo folders are not stored; PrepareAfterLoad
    /// restores them after loading.
    /// </summary>
    [DataContract]
    public class Order
    {
        /// <summary>
        /// A new order gets its folder at once, so files can be copied into it.
        /// </summary>
        public Order()
        {
            OrderId = Guid.NewGuid().ToString();
            DirectoryName = OrderId;
            CreatedOn = DateTime.Now;
            Photos = new List<PhotoItem>();
            Compositions = new List<CompositionOrderItem>();
            Directory.Require();
        }

        [DataMember]
        public List<CompositionOrderItem> Compositions { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; set; }

        public DirectoryInfoEx Directory
        {
            get { return DiLandRepository.Current.OrdersDirectory.GetChildDirectory(DirectoryName, false); }
        }

        [DataMember]
        public string DirectoryName { get; set; }

        [DataMember]
        public string Error { get; set; }

        public bool HasError { get { return Error != null; } }

        [DataMember]
        public bool IsDemo { get; set; }

        [DataMember]
        public bool IsImported { get; set; }

        [DataMember]
        public bool IsProcessed { get; set; }

        [DataMember]
        public bool IsSaved { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string OrderId { get; set; }

        [DataMember]
        public int OrderNumber { get; set; }

        [DataMember]
        public List<PhotoItem> Photos { get; set; }

        public IEnumerable<CompositionOrderItem> GetCompositions()
        {
            return Compositions;
        }

        /// <summary>
        /// One job per print copy, then one per output page of each composition copy. Pages are
        /// the rendered files OrderProcessor2 writes: the prints as &lt;photo id&gt;.jpg, the pages
        /// as &lt;composition id&gt;\0001.jpg and on, with a blank last page for a duplex product
        /// with an odd number of pages. Compositions must be prepared.
        /// </summary>
        public IEnumerable<OrderJob> GetJobs()
        {
            var jobs = new List<OrderJob>();
            foreach (var photo in GetSimplePrints())
            {
                for (int i = 0; i < photo.Quantity; i++)
                {
                    jobs.Add(CreateJob(photo.Id, photo.Product, photo.PaperType, Directory.GetChildFile(photo.Id + ".jpg"), true, photo.ApplyCrop));
                }
            }
            foreach (var item in Compositions)
            {
                var dir = Directory.GetChildDirectory(item.CompositionOrderItemId, false);
                var pages = item.Product.GetOutPagesCount(item.Composition);
                if (item.Product.IsDuplex && item.Composition.Pages.Count % 2 != 0)
                {
                    pages++;
                }
                for (int i = 0; i < item.Quantity; i++)
                {
                    for (int page = 1; page <= pages; page++)
                    {
                        var isFront = !item.Product.IsDuplex || page % 2 != 0;
                        jobs.Add(CreateJob(item.CompositionOrderItemId, item.Product, item.PaperType, dir.GetChildFile(page.ToString("0000") + ".jpg"), isFront, false));
                    }
                }
            }
            return jobs;
        }

        /// <summary>
        /// The selected photos with a product that belong to no composition.
        /// </summary>
        public IEnumerable<PhotoItem> GetSimplePrints()
        {
            return Photos.Where(x => x.IsSelected && x.Product != null && string.IsNullOrEmpty(x.CompositionOrderItemId)).ToList();
        }

        public void PrepareAfterLoad()
        {
            PreparePhotosAfterLoad();
            foreach (var item in Compositions)
            {
                item.PrepareAfterLoad();
            }
        }

        public void PreparePhotosAfterLoad()
        {
            foreach (var photo in Photos)
            {
                photo.OrderDirectory = Directory;
                if (!string.IsNullOrEmpty(photo.ProductId))
                {
                    photo.Product = DiLandApp.Core.GetProductById(photo.ProductId);
                }
            }
        }

        /// <summary>
        /// Writes Order.xml and the order's entry in the orders list. An order without a number
        /// takes the next one.
        /// </summary>
        public void Save()
        {
            if (OrderNumber == 0)
            {
                OrderNumber = DiLandApp.Core.OrderNumberGenerator.GetNext();
            }
            foreach (var photo in Photos.Where(x => x.Product != null))
            {
                photo.ProductId = photo.Product.Id;
            }
            new StoredObject<Order>(this).SaveTo(Directory.GetChildFile("Order.xml").FullName);

            var orders = DiLandApp.Core.GetOrders();
            var info = orders.Object.FirstOrDefault(x => x.OrderId == OrderId);
            if (info == null)
            {
                info = new OrderInfo { OrderId = OrderId, DirectoryName = DirectoryName, DateTime = CreatedOn };
                orders.Object.Add(info);
            }
            info.Name = Name;
            orders.SaveTo(DiLandRepository.Current.OrdersFile.FullName);
        }

        private OrderJob CreateJob(string itemId, Product product, PaperType paperType, FileInfoEx file, bool isFront, bool applyCrop)
        {
            return new OrderJob
            {
                Id = Guid.NewGuid().ToString(),
                OrderId = OrderId,
                ItemId = itemId,
                ProductId = product.Id,
                FileName = file.FullName,
                MediaSize = product.OutputMediaSize,
                IsDuplex = product.IsDuplex,
                IsFront = isFront,
                Glossy = paperType == PaperType.Glossy,
                IsDemo = IsDemo,
                ApplyCrop = applyCrop
            };
        }
    }
}
