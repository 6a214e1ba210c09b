/*
 * Holds the showText integer from a ShowTextChange event, along with the delegate signature its
 * handlers must match.
 */
using System.Windows.Forms;

namespace AxBARCODELib
{
    public delegate void _DBarcodeEvents_ShowTextChangeEventHandler(object sender, _DBarcodeEvents_ShowTextChangeEvent e);

    public class _DBarcodeEvents_ShowTextChangeEvent
    {
        public int showText;

        public _DBarcodeEvents_ShowTextChangeEvent(int showText)
        {
            this.showText = showText;
        }
    }
}
