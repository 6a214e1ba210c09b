/*
 * Holds the working state of the events views: one XPO unit of work, the current event loaded
 * through it, and the parameter objects and photo collections the views fill in. Reset rebuilds
 * that state in place and replaces the unit of work. The customer monitor and CanCloseViews are
 * set only by the constructor, so they survive resets. Disposing the object disposes whichever
 * unit of work is current when the base class gathers its disposables.
 */
namespace ValnoRa.DiLand.WindowsApp.Events
{
    using ValnoRa.Base.ComponentModel;
    using ValnoRa.DiLand.Library.Domain;
    using System;
    using System.Collections.Generic;

    internal class EventsViewState : DisposableObject
    {
        #region Constructors

        public EventsViewState()
        {
            // On this first call UnitOfWork is still null, so Reset skips the dispose step and
            // only creates the session.
            this.Reset();
            // The monitor starts as a null-object implementation rather than null, until a caller
            // assigns another.
            this.CustomerMonitor = new NullCustomerMonitor();
            this.CanCloseViews = true;
        }

        #endregion Constructors

        #region Properties

        public AcquisitionParameters AcquisitionParameters
        {
            get;
            private set;
        }
        public Boolean CanCloseViews
        {
            get;
            set;
        }
        public ICustomerMonitor CustomerMonitor
        {
            get;
            set;
        }
        public String DestinationDirectory
        {
            get;
            set;
        }
        public String EndUserName
        {
            get;
            set;
        }
        public Event Event
        {
            get;
            private set;
        }
        public ExportParameters ExportParameters
        {
            get;
            private set;
        }
        public ICollection<EventPhoto> FoundPhotos
        {
            get;
            private set;
        }
        public ICollection<EventPhoto> LastCreatedPhotoAcquisitionPhotos
        {
            get;
            set;
        }
        public ICollection<EventPhoto> ManualSelectedPhotos
        {
            get;
            private set;
        }
        public Boolean ManualSelection
        {
            get;
            set;
        }
        public Order Order
        {
            get;
            set;
        }
        public ICollection<EventPhoto> OrderedPhotos
        {
            get;
            private set;
        }
        public SearchParameters SearchParameters
        {
            get;
            set;
        }
        public ICollection<EventPhoto> SelectedPhotos
        {
            get;
            private set;
        }
        public Int32 SlideshowGlobalId
        {
            get;
            set;
        }
        public String SourceDirectory
        {
            get;
            set;
        }
        public DevExpress.Xpo.UnitOfWork UnitOfWork
        {
            get;
            private set;
        }

        #endregion Properties

        #region Methods

        public void Reset()
        {
            // The previous unit of work is disposed before being replaced, so each reset leaves
            // one open session.
            if (this.UnitOfWork != null)
            {
                this.UnitOfWork.Dispose();
            }
            this.UnitOfWork = new DevExpress.Xpo.UnitOfWork();
            this.Event = DomainHelper.GetCurrentEvent(UnitOfWork);
            this.AcquisitionParameters = new AcquisitionParameters();
            this.ExportParameters = new ExportParameters();
            this.DestinationDirectory = null;
            // Each collection is replaced with a fresh empty list rather than cleared, so a caller
            // still holding an old list keeps its contents.
            this.FoundPhotos = new List<EventPhoto>();
            this.LastCreatedPhotoAcquisitionPhotos = new List<EventPhoto>();
            this.ManualSelectedPhotos = new List<EventPhoto>();
            this.OrderedPhotos = new List<EventPhoto>();
            this.ManualSelection = false;
            this.SearchParameters = new SearchParameters();
            this.SelectedPhotos = new List<EventPhoto>();
            this.SourceDirectory = null;
            this.Order = null;
            // EndUserName resets to an empty string, whereas the directories and Order go back to
            // null.
            this.EndUserName = "";
        }

        protected override void RegisterDisposableObjects(ICollection<IDisposable> disposableObjects)
        {
            // Adds the unit of work that is current at call time to the list the base class
            // disposes.
            base.RegisterDisposableObjects(disposableObjects);
            disposableObjects.Add(this.UnitOfWork);
        }

        #endregion Methods
    }
}
