/*
 * Button sets a message box can offer, from OK alone to Yes/No/Cancel.
 */
namespace ValnoRa.Base.ComponentModel
{
    public enum MessageBoxButtonEx
    {
        OK,
        OKCancel,
        YesNo,
        YesNoCancel
    }
}
