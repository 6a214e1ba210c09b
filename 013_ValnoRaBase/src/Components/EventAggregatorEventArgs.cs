using System;

namespace ValnoRa.Base.Components
{
	public class EventAggregatorEventArgs : EventArgs
	{
		/// <summary>
		/// An event raised through the EventAggregator: its name and the value sent with it.
		/// </summary>
		public EventAggregatorEventArgs(string name, object parameter)
		{
			Name = name;
			Parameter = parameter;
		}

		public string Name { get; private set; }
		public object Parameter { get; private set; }
	}
}
