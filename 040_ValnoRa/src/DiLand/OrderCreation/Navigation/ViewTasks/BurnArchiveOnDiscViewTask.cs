using System;
using ValnoRa.Base.WindowsApp.Navigation;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources;
using ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps;
using ValnoRa.DiLand.OrderCreation.Properties;
using ValnoRa.DiLand.WindowsApp;
using ValnoRa.Base.DigitalSignage;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewTasks
{
    class BurnArchiveOnDiscViewTask : OrderViewTask
    {
        /// <summary>
        /// A null or empty BurnStorageDirectory means burning to discs, and any other value means
        /// writing to that folder.
        /// </summary>
        private bool SupportsBurnToFolder
        {
            get
            {
                if (!string.IsNullOrEmpty(DiLandApp.Core.Settings.BurnStorageDirectory))
                    return true;

                return false;
            }
        }
        public override void AddViewSteps(Action<ViewStep<OrderViewState>> add)
        {

            // The demo check runs before both the folder path and the disc path.
            add(new ViewSteps.CheckForDemoViewStep());

            // The folder path returns early, so removing the BurnTemp copy below happens only when
            // burning to discs.
            if (SupportsBurnToFolder)
            {
                add(new ViewSteps.PrepareBurnToFolderViewStep()); // Carica l'immagine di backup in BurnTemp e prende le immagini della cartella BurnTemp
                add(new ViewSteps.BurnToFolderViewStep()); // Sposta le immagini nella cartella da cui verranno caricate in cloud
                return;
            }
            else
            {
                add(new ViewSteps.BurnSpaceNotificationViewStep());
                add(new ViewSteps.BurnProcessConfirmationViewStep());

                // Ciclo che itera sul numero di cartelle contenute dentro la cartella trascritbile su disco per avere il corretto numero di masterizzazioni
                for (int i = 0; i < this.ViewState.Order.BurnDirectory.GetDirectories("*").Count; ++i)
                {
                    // Adds one insert, burn and error-handling group per subfolder, counted once
                    // when the list is built. For example, three folders add nine steps, and no
                    // folders add none.
                    add(new ViewSteps.InsertDiscToBurnViewStep());
                    add(new ViewSteps.BurnViewStep());
                    add(new ViewSteps.ManageBurnExceptionViewStep());
                }
            }

            add(new ViewSteps.RemoveRemovableMediaViewStep(new DiscRemovableMediaBehaviour(), false)); // Rimuove la copia dell'archivio di backup dentro la cartella BurnTemp
        }

        public override ViewStepPosition GetPreviousViewTaskPosition()
        {
            return ViewStepPosition.AtEnd;
        }
    }
}
