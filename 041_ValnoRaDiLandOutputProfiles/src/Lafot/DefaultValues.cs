using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using ValnoRa.Common;
using ValnoRa.DiLand;
using ValnoRa.DiLand.Domain;

namespace ValnoRa.DiLand.OutputProfiles.Lafot
{
    /// <summary>
    /// Gestisce i valori di default per il profilo.
    /// </summary>
    public sealed class DefaultValues
    {
        /// <summary>
        /// Valore di default per la proprietà "HotFolder".
        /// </summary>
        public const string HotFolder = @"C:\Lafot";

        /// <summary>
        /// Valore di default per la proprietà "RotationType".
        /// </summary>
        public const int RotationType = ValnoRa.DiLand.OutputProfiles.Lafot.Rotation.ByProduct;

        /// <summary>
        /// Valore di default per la proprietà "DefaultDisplayFill".
        /// </summary>
        public const bool DefaultDisplayFill = true;

        /// <summary>
        /// The private constructor keeps this constants-only class from being created.
        /// </summary>
        private DefaultValues() { }
    }
}
