/*
 * Copies every selected photo before the order proceeds, as a job with one progress tick per
 * photo. GetJob commits the view state's unit of work, then builds a CopyPhotosJob. The job's
 * OnInitialize suspends the loader and snapshots the selected items. GetProgressMaximum and
 * OnExecute both use that snapshot, so initialization must come first. Cancelling asks for Yes/No
 * confirmation; only Yes shows the wait display and forwards the cancel to the base on a pool
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DevExpress.Xpo;

using ValnoRa.Base;
using ValnoRa.Base.Jobs;
using ValnoRa.Base.Workers;
using ValnoRa.Base.WindowsApp;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;

using ValnoRa.Base.IO;
using System.Windows.Media.Imaging;
using System.Windows;
using static ValnoRa.Base.Lang;
using ValnoRa.DiLand.OrderCreation.Navigation.Views;


namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    class CopyPhotosViewStep : ExecuteJobViewStep
    {

        /// <summary>
        /// Outside AlviVik a cancel here cancels the whole operation, which is why OnCancel asks the
        /// customer to confirm cancelling the order.
        /// </summary>
        public override ExecuteJobViewCancelJobStrategy CancelJobStrategy
        {
            get
            {
                if (DiLandApp.Core.SystemSettings.IsAlviVik)
                {
                    return base.CancelJobStrategy;
                }
                else
                {
                    return ExecuteJobViewCancelJobStrategy.CancelOperation;
                }
            }
        }

        public CopyPhotosViewStep()
        {
        }

        public override void OnCancel(Job job)
        {
            // The callback result is cast to MessageBoxResult; No or any other result returns
            // without calling base.OnCancel, so the job keeps running.
            ViewUtils.ShowMessage(
                                        View,
                                        "S_Messages_CancelOrder",
                                        MessageBoxButton.YesNo,
                                        (x) =>
                                        {
                                            if ((MessageBoxResult)x == MessageBoxResult.Yes)
                                            {
                                                WindowsUtils.FindAncestor<IOrderView>(View).DisplayWait();
                                                // base.OnCancel runs on a thread-pool thread 200 ms
                                                // after the wait display is requested, not on the
                                                // calling thread.
                                                System.Threading.ThreadPool.QueueUserWorkItem((o) =>
                                                {
                                                    System.Threading.Thread.Sleep(200);
                                                    base.OnCancel(job);
                                                });
                                            }
                                        });
            
        }

        protected override bool Display()
        {
            // Without a photo loader there is nothing to copy, so the step is skipped.
            return ViewNavigator.ViewState.PhotoLoader != null;
        }

        protected override BitmapSource GetImage()
        {
            return GetImageHelper.GetImage("Jobs", "CopyPhotos.png");
        }

        protected override Job GetJob()
        {
            OrderViewState state = ViewNavigator.ViewState;
            // Pending changes in the shared unit of work are committed before the job exists, so
            // the commit happens even if the job is later cancelled.
            state.UnitOfWork.CommitChanges();
            return new CopyPhotosJob(state.PhotoLoader);
        }

        internal class CopyPhotosJob : Job
        {
            private readonly PhotoLoader photoLoader;
            /// <summary>
            /// Starts as an empty list, so with a null loader GetProgressMaximum returns 0 and
            /// OnExecute copies nothing.
            /// </summary>
            private ICollection<PhotoItem> items = new List<PhotoItem>();

            public CopyPhotosJob(PhotoLoader photoLoader)
            {
                this.photoLoader = photoLoader;
            }

            protected override int GetProgressMaximum()
            {
                return this.items.Count();
            }

            protected override void OnExecute()
            {
                foreach (PhotoItem item in this.items)
                {
                    // Status is checked once per item before its copy, so any stop it raises falls
                    // between items, never inside a Copy call.
                    CheckStatus(true);
                    item.Copy();
                    // One tick per item: with 12 items the maximum is 12 and the value reaches 12
                    // after the last copy.
                    IncrementProgressValue(1);
                }
            }

            protected override void OnInitialize()
            {
                base.OnInitialize();
                if (this.photoLoader != null)
                {
                    // The loader is suspended before its selection is read. ToList then fixes the
                    // item list, so later selection changes do not alter the count or the items
                    // copied.
                    this.photoLoader.Suspend();
                    AllSelectedPhotosMediaFilter filter = new AllSelectedPhotosMediaFilter(this.photoLoader);
                    this.items = filter.GetFilteredItems().Cast<PhotoItem>().ToList();
                }
            }
        }
    }
}
