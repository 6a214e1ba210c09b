/*
 * An integer index paired with an X and Y offset.
 */
namespace ValnoRa.DiLand.SL.SilverlightApp.Domain
{
    public class RenderPageRef
    {
        public int Index { get; set; }
        public double XOffset { get; set; }
        public double YOffset { get; set; }
    }
}
