using ValnoRa.DiLand.Library.Jobs;
using System.IO;
using System.Threading;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// View Step che compare quando la cartella degli ordini TransferAndUpload scompare.
    /// E' possibile anche forzare la scomparsa inserendo il percorso su parametro "directory"
    /// </summary>
    internal class TransferredOutputProfileTransferOrdersViewStep : ExecuteRelayJobViewStep
    {
        #region Fields (2) 
        private readonly string directory;
        private readonly string message;
        #endregion Fields 

        #region Constructors (1) 
        public TransferredOutputProfileTransferOrdersViewStep(string message, string directory)
        {
            this.message = message;
            this.directory = directory;
        }
        #endregion Constructors 

        #region Overrides (2) 
        protected override string GetMessage()
        {
            return message;
        }

        /// <summary>
        /// Blocks until the directory is gone, polling every 300 ms with no timeout; a directory
        /// that stays means the step never ends.
        /// </summary>
        protected override void OnExecute()
        {
            while (Directory.Exists(directory))
            {
                Thread.Sleep(300);
            }
        }
        #endregion Overrides 
    }
}
