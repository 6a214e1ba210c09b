/*
 * Event arguments carrying one untyped payload object, settable by the sender.
 */
using System;

namespace ValnoRa.Base.Helpers
{
    public class PipeEventArgs : EventArgs
    {
        public object Data { get; set; }
    }
}
