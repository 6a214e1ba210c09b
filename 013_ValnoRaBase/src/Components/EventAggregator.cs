using System;
using ValnoRa.Base.Utils;

namespace ValnoRa.Base.Components
{
	/// <summary>
	/// One shared channel of named events: any part raises, any subscriber hears every event and
	/// filters by name. A handler of a view runs on the view's thread.
	/// </summary>
	public class EventAggregator
	{
		public static readonly EventAggregator Instance = new EventAggregator();

		public event EventHandler<EventAggregatorEventArgs> EventRaised;

		public void RaiseEvent<T>(string name, T parameter)
		{
			DelegateUtils.RaiseSync(EventRaised, this, new EventAggregatorEventArgs(name, parameter));
		}
	}
}
