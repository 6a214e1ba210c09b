/*
 * Handler signature for TypeChange events: a sender plus a TypeChangeEvent argument.
 */
using System.Windows.Forms;

namespace AxBARCODELib
{
    public delegate void _DBarcodeEvents_TypeChangeEventHandler(object sender, _DBarcodeEvents_TypeChangeEvent e);
}
