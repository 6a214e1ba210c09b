using ValnoRa.Base;
using ValnoRa.Base.Services.Burning;

namespace ValnoRa.DiLand.WindowsApp
{
    /// <summary>
    /// Tray commands for the disc drive of the burning service's default burner. The burner can
    /// only open and close its tray, so locking the tray is not possible and does nothing; without
    /// a burner every command does nothing.
    /// </summary>
    internal static class Disc
    {
        public static void Close()
        {
            var burner = GetBurner();
            if (burner != null)
                burner.TrayClose();
        }

        public static void Eject()
        {
            var burner = GetBurner();
            if (burner != null)
                burner.TrayEject();
        }

        public static void Lock()
        {
        }

        public static void SafeClose()
        {
            Close();
        }

        public static void Unlock()
        {
        }

        private static Burner GetBurner()
        {
            var burningService = ServiceManager.GetService<IBurningService>();
            return burningService != null ? burningService.GetBurnerByName(null) : null;
        }
    }
}
