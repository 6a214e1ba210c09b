/*
 * Orders OrderPageImage objects for non-generic sorts, first by their order line's Position, then
 * by the page image's Y, then by its X.
 */
using System.Collections;
namespace ValnoRa.DiLand.Domain
{
    public class OrderPageImagePositionComparer : IComparer
    {
        public int Compare(object x, object y)
        {
        	// Any argument that is not an OrderPageImage makes these casts throw.
        	OrderPageImage opi1 = (OrderPageImage)x;
        	OrderPageImage opi2 = (OrderPageImage)y;
        	// Negative means x sorts first; for example, positions 3 and 5 give -2.
        	int res = opi1.OrderLine.Position - opi2.OrderLine.Position;
        	if( res == 0) {
        		PageImage pi1 = opi1.GetPageImage();
        		PageImage pi2 = opi2.GetPageImage();
        		// On equal Y, such as 10 and 10, X values 4 and 7 return -3.
        		if( pi1.Y == pi2.Y) {
        			return pi1.X - pi2.X;
        		}
        		else {
        			return pi1.Y - pi2.Y;
        		}       		
           	}
            return res;
        }
    }
}
