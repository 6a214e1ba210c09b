namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// Display names the domain's classes and fields are shown under.
    /// </summary>
    public static class Labels
    {
        public const string EmailDisplayName = "E-mail";

        public const string MarketingEndUserDetailsDisplayName = "Marketing end user details";
    }
}
