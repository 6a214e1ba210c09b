using System;
using ValnoRa.Base.WindowsApp.Navigation;

using OCVS=ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    /// <summary>
    /// Writes the archive and splits it into per-disc folders, then hands over to
    /// BurnArchiveOnDiscViewTask.
    /// </summary>
    class ArchiveOnDiscViewTask : OrderViewTask
    {
        private bool isComingBack = false;

        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {
            // Scrive la copia dell'archivio nella cartella BurnTemp
            add(new OCVS.ArchiveOnDiscViewStep());

            // Questo viewstep si occupa di copiare il contenuto delle cartelle che 
            // rappresentano i dischi dentro burntemp
            add(new OCVS.CopyBurnTempDirectoryContentInDiscsToBurnViewStep());
        }

        /// <summary>
        /// The isComingBack flag makes the burn task follow only once, and any later call returns
        /// null.
        /// </summary>
        public override ViewTask<OrderViewState> GetNextViewTask()
        {
            if (!this.isComingBack)
            {
                this.isComingBack = true;
                return new BurnArchiveOnDiscViewTask();
            }

            return null;
        }

        public override ViewStepPosition GetPreviousViewTaskPosition()
        {
            return ViewStepPosition.AtEnd;
        }
    }
}
