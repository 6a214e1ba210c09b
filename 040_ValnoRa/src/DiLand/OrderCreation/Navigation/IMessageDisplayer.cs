/*
 * Declares showing a message object for a set duration with a close callback, plus hiding it.
 */
using System;

namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	public interface IMessageDisplayer
	{
		void DisplayMessage(object message, TimeSpan duration, Action onClose);
		void HideMessage();
	}
}
