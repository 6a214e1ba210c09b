namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// The archive the customer chose, as OrderViewState.ArchiveType holds it: the order lines
    /// read 1 as USB, 2 as disc and 3 as the passport photos on USB.
    /// </summary>
    internal enum ArchiveTypeNativeEnum
    {
        NoArchive = 0,
        Usb = 1,
        BurnOnDisc = 2,
        PassportPhotos = 3
    }
}
