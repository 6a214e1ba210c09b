namespace ValnoRa.DiLand.OrderCreation.LanrenexControls
{
    using System.Windows;

    /// <summary>
    /// Switches shared by the Lanrenex controls.
    /// </summary>
    public static class Global
    {
        static Global()
        {
            LanrenexEditPhotosAutoVisibility = Visibility.Visible;
        }

        /// <summary>
        /// Anything but Visible hides the LanrenexMatic auto corrections in the edit photos tabs.
        /// </summary>
        public static Visibility LanrenexEditPhotosAutoVisibility { get; set; }
    }
}
