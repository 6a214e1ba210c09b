/*
 * Raises PresentationChanged and returns three field strings: general, AlviVik and print tool.
 */
using System;

namespace ValnoRa.DiLand.Library.Domain
{
    public interface INotifyPresentationChanged
    {
        event EventHandler PresentationChanged;

        string GetFields();
        string GetAlviVikFields();
        string GetPrintToolFields();
    }
}
