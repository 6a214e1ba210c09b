/*
 * Carries a rectangle's background brush and compares instances by the brushes' invariant string
 * forms.
 */
using System;
using System.Windows.Media;

namespace ValnoRa.ZenmeNix.Flexy
{
    public class FlexyRectangleDataObjectInfo : FlexyPageItemDataObjectInfo
    {
        public Brush Background { get; set; }


        public override bool Equals( object obj )
        {
            var other = obj as FlexyRectangleDataObjectInfo;

            if (other == null)
                return false;

            // Comparing invariant strings matches brush content, not object identity, so two
            // separate brushes of one color match; case is ignored.
            var converter = new BrushConverter();
            return string.Equals(
                converter.ConvertToInvariantString( Background ),
                converter.ConvertToInvariantString( other.Background ),
                StringComparison.OrdinalIgnoreCase );
        }
    }
}
