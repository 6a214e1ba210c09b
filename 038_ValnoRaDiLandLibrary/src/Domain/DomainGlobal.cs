/*
 * Process-wide static settings with defaults here; every field is public and writable, and
 * KisMachineName starts null.
 */
namespace ValnoRa.DiLand.Library.Domain
{
    public static class DomainGlobal
    {
		public static bool DisplayPassportPhotoFaceMeasuresAverage = false;

        public static string HomeConfigurationName = "HOME";

        public static bool IsIxvonoPrintToolFamilyProduct = false;

        public static bool IsIxvonoQuickLab = false;

        public static string KisMachineName = null;
    }
}
