/*
 * Holds the printFix integer from a PrintFixChange event, along with the delegate signature its
 * handlers must match.
 */
using System.Windows.Forms;

namespace AxBARCODELib
{
    public delegate void _DBarcodeEvents_PrintFixChangeEventHandler(object sender, _DBarcodeEvents_PrintFixChangeEvent e);

    public class _DBarcodeEvents_PrintFixChangeEvent
    {
        public int printFix;

        public _DBarcodeEvents_PrintFixChangeEvent(int printFix)
        {
            this.printFix = printFix;
        }
    }
}
