/*
 * Contract to show a message object for a duration with a close callback, and to hide it.
 */
using System;

namespace ValnoRa.Base.ComponentModel
{
    public interface IMessageDisplayer
    {
        void DisplayMessage(object message, TimeSpan duration, Action onClose);
        void HideMessage();
    }
}
