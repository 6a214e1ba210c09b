namespace ValnoRa.DiLand.OutputProfiles.LuminSys
{
    /// <summary>
    /// Gestisce i valori di default per il profilo.
    /// </summary>
    public sealed class DefaultValues
    {
        /// <summary>
        /// Valore di default per la proprietà "LabCode".
        /// </summary>
        public const string LabCode = @"";

        /// <summary>
        /// Valore di default per la proprietà "WebPortal".
        /// </summary>
        public const string WebPortal = @"";

        /// <summary>
        /// Valore di default per la proprietà "FolderExt".
        /// </summary>
        public const string FolderExt = "COR";

        private DefaultValues() { }
    }
}
