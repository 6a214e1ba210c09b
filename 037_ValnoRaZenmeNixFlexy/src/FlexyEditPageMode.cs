namespace ValnoRa.ZenmeNix.Flexy
{
    /// <summary>
    /// Defines how will the user edit this page.
    /// </summary>
    public enum FlexyEditPageMode
    {
        /// <summary>
        /// The modes are listed from simplest to most structured editing.
        /// </summary>
        Easy,
        Creative,
        Frame,
        EasyModeDragOut,
        // The Silverlight kiosk's (043) editor modes.
        EditCrop,
        Locked,
        UnlockedFrame,
        UnlockedItems
    }
}
