/*
 * Holds the autoType integer from an AutoTypeChange event, along with the delegate signature its
 * handlers must match.
 */
using System.Windows.Forms;

namespace AxBARCODELib
{
    public delegate void _DBarcodeEvents_AutoTypeChangeEventHandler(object sender, _DBarcodeEvents_AutoTypeChangeEvent e);

    public class _DBarcodeEvents_AutoTypeChangeEvent
    {
        public int autoType;

        public _DBarcodeEvents_AutoTypeChangeEvent(int autoType)
        {
            this.autoType = autoType;
        }
    }
}
