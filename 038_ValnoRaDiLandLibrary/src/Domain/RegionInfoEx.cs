using System.Globalization;

namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A region a calendar can be made for (its holidays and names).
    /// </summary>
    public class RegionInfoEx : RegionInfo
    {
        public RegionInfoEx(string name)
            : base(name)
        {
        }
    }
}
