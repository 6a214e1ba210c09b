/*
 * Holds the indexes and positions of the first and last realized items.
 */
namespace VirtualCollection.VirtualCollection
{
    public class ItemLayoutInfo
    {
        public int FirstRealizedItemIndex,
            LastRealizedItemIndex;
        public double FirstRealizedLineTop, FirstRealizedItemLeft;
    }
}
