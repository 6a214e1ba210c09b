/*
 * Handler signature for TextChange events: a sender plus a TextChangeEvent argument.
 */
using System.Windows.Forms;

namespace AxBARCODELib
{
    public delegate void _DBarcodeEvents_TextChangeEventHandler(object sender, _DBarcodeEvents_TextChangeEvent e);
}
