/*
 * Process-wide feature switches for the domain layer, each a public static field with its default
 * set here. Assigning one changes it for the whole process. The expiration field starts at
 * DateTime.MinValue until code assigns it.
 */
using System;

namespace ValnoRa.DiLand.Library.Domain
{
    public static class DomainFeatures
    {
        public static bool ArchivePassportPhotosOnUsb = false;

		public static bool IxvonoFineMatte = true;

        public static bool IxvonoLuster = true;

        public static bool IxvonoPanorama = true;

        public static bool LayoutCalculator = true;

        public static bool PartialMatte = true;

        public static bool SupportsAvifFormat = false;

        public static bool SupportsCY_DISUP = false;

        public static bool SupportsHeicFormat = false;

        public static bool SupportsPaperMediaTypes = false;

        public static bool SupportsPdfFormat = false;

        public static DateTime UpdatesExpirationDate = DateTime.MinValue;
    }
}
