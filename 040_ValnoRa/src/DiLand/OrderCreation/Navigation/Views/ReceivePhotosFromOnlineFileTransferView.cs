namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Photos sent from the phone through the online file transfer service. Stand-in: the service
    /// is not reached from here, so the view only says that it needs the internet and no photos
    /// arrive.
    /// </summary>
    public class ReceivePhotosFromOnlineFileTransferView : NextOperationView
    {
        public ReceivePhotosFromOnlineFileTransferView()
            : base(null, "S_Messages_InternetConnectionIsRequired", new NextOperationItem[0])
        {
        }
    }
}
