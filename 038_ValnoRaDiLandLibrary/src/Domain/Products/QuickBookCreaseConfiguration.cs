namespace ValnoRa.DiLand.Library.Domain.Products
{
    /// <summary>
    /// Where a cover is creased: the positions (tenths of mm), and at each position how many
    /// lines, how far apart (tenths of mm).
    /// </summary>
    public class QuickBookCreaseConfiguration
    {
        public int CreaseNumOfCreaseLine { get; set; }

        public int CreaseNumOfPerPos { get; set; }

        public int CreasePitchOfPerPos { get; set; }

        public int[] CreasePosOfCreaseLine { get; set; }
    }
}
