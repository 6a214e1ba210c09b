// Stand-in for StarBurnX's drive collection (COM interop of a disc burner SDK, not to be had):
// always empty.
using System.Collections;

namespace RocketDivision.StarBurnX
{
    public class DrivesClass : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            return new Drive[0].GetEnumerator();
        }
    }
}
