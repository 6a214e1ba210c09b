/*
 * Holds the fallback Folder, QuantityOnFileName and DefaultDisplayFill values NoritsuOutputProfile
 * uses when its custom properties lack them.
 */
namespace ValnoRa.DiLand.OutputProfiles.Noritsu
{
    public sealed class DefaultValues
    {
        public const string Folder = @"C:\Noritsu";
        public const bool QuantityOnFileName = true;
        public const bool DefaultDisplayFill = true;

        private DefaultValues()
        {
        }
    }
}
