/*
 * Prepares every graphic item that DomainHelper reports as needing preparation, inside one
 * UnitOfWork owned by the job. Items are loaded in OnInitialize, so GetProgressMaximum can report
 * their count, are processed in PrepareFrames, and the unit of work is disposed in OnAfterExecute.
 * Changes to items and settings are committed together once, after the loop.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    public class PrepareProductFramesJob : Job
    {
        readonly UnitOfWork uow = new UnitOfWork();

        #region PrepareProductFramesJob

        ICollection<IGraphicItemToPrepare> items;

        /// <summary>
        /// Relies on items having been loaded by OnInitialize.
        /// </summary>
        protected override int GetProgressMaximum()
        {
            return items.Count;
        }

        protected override void OnAfterExecute()
        {
            base.OnAfterExecute();
            uow.Dispose();
        }

        protected override void OnExecute()
        {
            PrepareFrames();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            items = ValnoRa.DiLand.Library.Domain.DomainHelper.GetGraphicItemsToPrepare(uow);
        }
        #endregion

        #region Private
        private void PrepareFrames()
        {
            var settings = Settings.GetSettings(uow);

            foreach (var item in items)
            {
                CheckStatus(true);
                var increment = 1;
                try
                {
                    // Version and flags are updated before Prepare. On failure only HasError is
                    // set back to true, so a failed item keeps its new version and is not flagged
                    // to be prepared again.
                    item.Version++;
                    item.HasToPrepare = false;
                    item.HasError = false;
                    item.Prepare();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    item.HasError = true;
                }
                finally
                {
                    // Placed in finally so that failed items still advance progress.
                    IncrementProgressValue(increment);
                }
            }

            // After the loop the settings mark preparation as done and store fixed version
            // markers; they are saved in the same commit as the items.
            settings.HasToPrepareFrames = false;
            settings.PrepareAllFramesVersion = 4;
            settings.PrepareAllIDPhotoCardGraphicsVersion = 7;

            uow.CommitChanges();
        }
        #endregion
    }
}
