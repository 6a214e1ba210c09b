/*
 * Event data for one page item control, which is set at construction and cannot be changed from
 * outside.
 */
using System;

namespace ValnoRa.ZenmeNix.Flexy.Controls
{
    public class FlexyPageItemEventArgs : EventArgs
    {
        public FlexyPageItemEventArgs(FlexyPageItemControl item)
        {
            Item = item;
        }

        public FlexyPageItemControl Item { get; private set; }
    }
}
