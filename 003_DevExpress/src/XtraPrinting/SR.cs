/*
 * Holds public string constants that name events, report and page areas, controls and coordinates;
 * each constant's value is exactly its own identifier, so callers share one spelling for these
 * keys.
 */
namespace DevExpress.XtraPrinting
{
    using System;
    using System.Resources;

    /// <summary>
    /// Every member is a const, so C# copies each value into referencing code at compile time;
    /// changing a value here needs those callers rebuilt.
    /// </summary>
    public class SR
    {
        public const string AfterMarginsChange = "AfterMarginsChange";
        public const string BeforeMarginsChange = "BeforeMarginsChange";
        public const string Brick = "Brick";
        public const string BrickClick = "BrickClick";
        public const string BrickDoubleClick = "BrickDoubleClick";
        public const string BrickDown = "BrickDown";
        public const string BrickMove = "BrickMove";
        public const string BrickUp = "BrickUp";
        public const string Detail = "Detail";
        public const string DetailFooter = "DetailFooter";
        public const string DetailHeader = "DetailHeader";
        /// <summary>
        /// Obsolete members still work but warn at use sites; moving to MarginalFooter or
        /// MarginalHeader changes the string passed, since those values differ.
        /// </summary>
        [Obsolete("Use the MarginalFooter instead.")]
        public const string PageFooter = "PageFooter";
        [Obsolete("Use the MarginalHeader instead.")]
        public const string PageHeader = "PageHeader";
        public const string InnerPageFooter = "InnerPageFooter";
        public const string InnerPageHeader = "InnerPageHeader";
        public const string MarginalFooter = "MarginalFooter";
        public const string MarginalHeader = "MarginalHeader";
        public const string PageSettingsChanged = "PageSettingsChanged";
        public const string PreviewControl = "PreviewControl";
        public const string PrintControl = "PrintControl";
        public const string ReportFooter = "ReportFooter";
        public const string ReportHeader = "ReportHeader";
        public const string Side = "Side";
        public const string Value = "Value";
        public const string X = "X";
        public const string Y = "Y";
    }
}
