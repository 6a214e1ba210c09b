using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Prepares every background flagged HasToPrepare, as PrepareProductFramesJob does with the frames,
    /// and then clears the settings flag. One unit of work, committed at the end.
    /// </summary>
    public class PrepareProductBackgroundsJob : Job
    {
        readonly UnitOfWork uow = new UnitOfWork();

        ICollection<ProductBackground> backgrounds;

        protected override int GetProgressMaximum()
        {
            return backgrounds.Count;
        }

        protected override void OnAfterExecute()
        {
            base.OnAfterExecute();
            uow.Dispose();
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            backgrounds = new XPCollection<ProductBackground>(uow).Where(x => x.HasToPrepare).ToList();
        }

        protected override void OnExecute()
        {
            foreach (var background in backgrounds)
            {
                CheckStatus(true);
                try
                {
                    // Cleared first, so a background that fails is not tried again on every run.
                    background.HasToPrepare = false;
                    background.Prepare();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
                finally
                {
                    IncrementProgressValue(1);
                }
            }

            Settings.GetSettings(uow).HasToPrepareBackgrounds = false;
            uow.CommitChanges();
        }
    }
}
