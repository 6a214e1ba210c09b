/*
 * Persistent log entry for a typed, categorised event, with helpers to record one immediately and
 * to delete all of them.
 */
using System;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.Domain
{
	public class EventInfo : SimpleObject
	{
		#region Static Methods

		public static void RegisterEvent(EventInfoType eventType, string category, string description)
		{
			// AfterConstruction stamps local time and the Info type before the caller's values are
			// applied, and the entry is saved at once.
			EventInfo ei = new EventInfo();
			ei.EventType = eventType;
			ei.Category = category;
			ei.Description = description;
			ei.Save();
		}

		public static void ClearEvents()
		{
			// Removes every stored entry through the default session.
			Session.DefaultSession.Delete(new XPCollection(typeof(EventInfo)));
		}
		#endregion

		private DateTime registeredOn;
		public DateTime RegisteredOn
		{
			get { return registeredOn; }
			set { registeredOn = value; }
		}

		private EventInfoType eventType;
		public EventInfoType EventType
		{
			get { return eventType; }
			set { eventType = value; }
		}

		public string EventTypeDesc
		{
			get 
			{
				switch (eventType)
				{
					case EventInfoType.Info:
						return "Informazione";

					case EventInfoType.Warning:
						return "Avviso";

					// Any type other than Info or Warning is shown as an error.
					default:
						return "Errore";
				}
			}
		}

		private string category;
		public string Category
		{
			get { return category; }
			set { category = value; }
		}

		private string description;
		[Size(1000)]
		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		public override void AfterConstruction()
		{
			base.AfterConstruction();
			registeredOn = DateTime.Now;
			eventType = EventInfoType.Info;
		}
	}
}
