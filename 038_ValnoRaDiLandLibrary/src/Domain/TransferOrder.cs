/*
 * Tracks an order whose files live in a directory under the repository's transfer orders location,
 * with status, dates, price, size and product summary persisted through XPO. The directory is
 * resolved lazily from DirectoryName, and Protect, Unprotect and ProtectOrUnprotectByStatus switch
 * its protection according to Status. Every save unprotects the directory, so protection applied
 * before a save is lifted by that save. The static ChangeStatus updates a stored order by key in
 * its own unit of work.
 */
using System;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.Library.Domain {
    public class TransferOrder : DomainObject, IProtectable {
        private readonly Lazy<DirectoryInfoEx> lazyDirectory;

        public TransferOrder(Session session) : base(session) {
            // Deferred so that DirectoryName is read on first access, after AfterConstruction or
            // loading has filled it in. Once resolved, later changes to DirectoryName do not move
            // Directory for this instance.
            lazyDirectory = new Lazy<DirectoryInfoEx>(() => {
                return DiLandRepository.Current.GetLocalOrExternalDirectory(
                    DiLandRepository.Current.TransferOrdersDirectory,
                    x => x.TransferOrdersDirectory,
                    this.DirectoryName,
                    false
                    );
            });
        }

        public DirectoryInfoEx Directory { get { return lazyDirectory.Value; } }

        public string DirectoryName {
            get { return GetPropertyValue<string>("DirectoryName"); }
            set { SetPropertyValue<string>("DirectoryName", value); }
        }

        public string EndUserName {
            get { return GetPropertyValue<string>("EndUserName"); }
            set { SetPropertyValue<string>("EndUserName", value); }
        }

        public string Number {
            get { return GetPropertyValue<string>("Number"); }
            set { SetPropertyValue<string>("Number", value); }
        }

        [Association]
        public OutputProfile OutputProfile {
            get { return GetPropertyValue<OutputProfile>("OutputProfile"); }
            set { SetPropertyValue<OutputProfile>("OutputProfile", value); }
        }

        public decimal Price {
            get { return GetPropertyValue<decimal>("Price"); }
            set { SetPropertyValue("Price", value); }
        }

        public string Products {
            get { return GetPropertyValue<string>("Products"); }
            set { SetPropertyValue<string>("Products", value); }
        }

        /// <summary>
        /// Size in mega bytes
        /// </summary>
        /// <value>The size in mb.</value>
        public decimal SizeInMB {
            get { return GetPropertyValue<decimal>("SizeInMB"); }
            set { SetPropertyValue("SizeInMB", value); }
        }
        
        public TransferOrderStatus Status {
            get { return GetPropertyValue<TransferOrderStatus>("Status"); }
            set { SetPropertyValue("Status", value); }
        }

        public DateTime TransferredDate {
            get { return GetPropertyValue<DateTime>("TransferredDate"); }
            set { SetPropertyValue("TransferredDate", value); }
        }

        public DateTime TrashedDate {
            get { return GetPropertyValue<DateTime>("TrashedDate"); }
            set { SetPropertyValue("TrashedDate", value); }
        }
        
        public static void ChangeStatus(object key, TransferOrderStatus status) {
            // Works in its own UnitOfWork, separate from any session already holding the order, so
            // copies in other sessions keep the old status until reloaded. An unknown key does
            // nothing.
            using(var unitOfWork = new UnitOfWork()) {
                var to = unitOfWork.GetObjectByKey<TransferOrder>(key);

                if(to != null) {
                    to.Status = status;
                    unitOfWork.CommitChanges();
                }
            }
        }
        
        public override void AfterConstruction() {
            base.AfterConstruction();
            this.Status = TransferOrderStatus.Creating;
            // Each new order gets a freshly generated directory name, which the lazy Directory
            // resolves later.
            this.DirectoryName = PathUtils.CreateDirectoryName();
            // Setting the defaults to minimum value means never transferred/trashed.
            this.TransferredDate = DateTime.MinValue;
            this.TrashedDate = DateTime.MinValue;
        }

        public void Protect() {
            Directory.FullName.ProtectOrUnprotect(true);
        }
        
        public void ProtectOrUnprotectByStatus() {
            // Creating leaves protection as it is, Transferible unprotects, and every other
            // status, such as Transferred or Trashed, protects.
            if(Status == TransferOrderStatus.Creating) {return;}
            if(Status == TransferOrderStatus.Transferible) {
                Unprotect();
                return;
            }

            Protect();
        }
        
        public void SetTransferred() {
            this.Status = TransferOrderStatus.Transferred;
            // Uses local clock time. The date stays at DateTime.MinValue until this is called.
            this.TransferredDate = DateTime.Now;
        }

        public void SetTrashed() {
            this.Status = TransferOrderStatus.Trashed;
            // Like SetTransferred, this only changes fields, and nothing is stored until the
            // session commits.
            this.TrashedDate = DateTime.Now;
        }

        public void Unprotect() {
            Directory.FullName.ProtectOrUnprotect(false);
        }

        public void UpdateSizeInMB() {
            // Stores the length reported for the directory in megabytes. It reads the directory on
            // each call, so it must be called again after files change.
            this.SizeInMB = Convert.ToDecimal(Directory.GetLength(FileSystemLengthUnit.MB));
        }
        
        protected override void OnSaved() {
            base.OnSaved();
            // Runs after every save, new or updated, and unprotects whatever the Status is. It
            // also triggers the lazy directory lookup if that has not happened yet.
            Unprotect();
        }
    }
}
