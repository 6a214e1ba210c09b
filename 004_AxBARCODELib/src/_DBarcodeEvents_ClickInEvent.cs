/*
 * Holds the x and y integers from a ClickIn event, along with the delegate signature its handlers
 * must match.
 */
using System.Windows.Forms;

namespace AxBARCODELib
{
    public delegate void _DBarcodeEvents_ClickInEventHandler(object sender, _DBarcodeEvents_ClickInEvent e);

    public class _DBarcodeEvents_ClickInEvent
    {
        public int x;
        public int y;

        public _DBarcodeEvents_ClickInEvent(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
    }
}
