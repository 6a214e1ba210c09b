/*
 * Contract for types that raise ProgressChanged through the standard ProgressChangedEventHandler.
 */
using System.ComponentModel;

namespace ValnoRa.Base
{
    public interface INotifyProgressChanged
    {
        event ProgressChangedEventHandler ProgressChanged;
    }
}
