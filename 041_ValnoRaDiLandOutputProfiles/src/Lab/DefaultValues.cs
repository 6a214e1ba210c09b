namespace ValnoRa.DiLand.OutputProfiles.Lab
{
    /// <summary>
    /// Gestisce i valori di default per il profilo.
    /// </summary>
    public sealed class DefaultValues
    {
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
