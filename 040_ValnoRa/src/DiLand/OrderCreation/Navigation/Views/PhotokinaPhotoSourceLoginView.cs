namespace ValnoRa.DiLand.OrderCreation.Navigation.Views
{
    /// <summary>
    /// Login to the Photokina photo service, which downloads the customer's photos. Stand-in: the
    /// service is not reached from here, so the view only says that it needs the internet and no
    /// photos arrive.
    /// </summary>
    public class PhotokinaPhotoSourceLoginView : NextOperationView
    {
        public PhotokinaPhotoSourceLoginView()
            : base(null, "S_Messages_InternetConnectionIsRequired", new NextOperationItem[0])
        {
        }
    }
}
