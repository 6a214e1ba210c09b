/*
 * Event provider that reads the newest version of EventPhotos.txt in the Events folder under an
 * output profile's local directory, deserialized from XML into an EventFileInfo. Both public
 * methods repeat the same lookup and read the file again on every call. They pick the monitor
 * matching the slideshow code. They then build wrappers whose files resolve under the Events
 * directory plus each event's DirectoryName.
 */
using System;
using System.Collections.Generic;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Serialization;

namespace ValnoRa.DiLand.Library.Domain
{
	public class OutputProfileEventProvider : IEventProvider
	{
		private readonly OutputProfile outputProfile;

		public OutputProfileEventProvider(OutputProfile outputProfile)
		{
			this.outputProfile = outputProfile;
		}

		/// <summary>
		/// Two passes: a case-insensitive exact match anywhere in the list wins over a "*" entry;
		/// for code "Lobby" with monitors "*" and "lobby", "lobby" is returned. Null when neither
		/// exists.
		/// </summary>
		private MonitorInfo FindMonitor(ICollection<MonitorInfo> monitors, string slideshowCode)
		{
			foreach (MonitorInfo monitor in monitors)
			{
				if (monitor.Name.Equals(slideshowCode, StringComparison.OrdinalIgnoreCase))
					return monitor;
			}
			foreach (MonitorInfo monitor in monitors)
			{
				if (monitor.Name.Equals("*", StringComparison.OrdinalIgnoreCase))
					return monitor;
			}
			return null;
		}

		public ICollection<OrderableEventPhoto> GetSlideshowPhotos(string slideshowCode)
		{
			var result = new List<OrderableEventPhoto>();

			DirectoryInfoEx directory = outputProfile.LocalDirectory.GetChildDirectory("Events");
			var mvfd = new MultiVersionFileDirectory(directory.FullName);
			FileInfoEx file = mvfd.GetLastVersionFile("EventPhotos.txt");
			// With no file or no matching monitor, an empty list is returned.
			if (file != null)
			{
				EventFileInfo eventFileInfo = SerializationUtils.DeserializeFromXmlFile<EventFileInfo>(file.FullName);
				MonitorInfo monitor = FindMonitor(eventFileInfo.Monitors, slideshowCode);
				if (monitor != null)
				{
					foreach (EventInfo eventInfo in monitor.Events)
					{
						// Events without photos are skipped, and the photos of all remaining
						// events are flattened in file order into one list.
						if (eventInfo.Photos != null && eventInfo.Photos.Count > 0)
						{
							foreach (EventPhotoInfo photo in eventInfo.Photos)
							{
								result.Add(new OutputProfileOrderableEventPhoto(photo, directory.GetChildDirectory(eventInfo.DirectoryName).FullName));
							}
						}
					}
				}
			}

			return result;
		}

		public ICollection<IOrderableEvent> GetEvents(string slideshowCode)
		{
			var result = new List<IOrderableEvent>();

			DirectoryInfoEx directory = outputProfile.LocalDirectory.GetChildDirectory("Events");
			var mvfd = new MultiVersionFileDirectory(directory.FullName);
			FileInfoEx file = mvfd.GetLastVersionFile("EventPhotos.txt");
			if (file != null)
			{
				EventFileInfo eventFileInfo = SerializationUtils.DeserializeFromXmlFile<EventFileInfo>(file.FullName);
				MonitorInfo monitor = FindMonitor(eventFileInfo.Monitors, slideshowCode);
				if (monitor != null)
				{
					foreach (EventInfo eventInfo in monitor.Events)
					{
						// Unlike GetSlideshowPhotos, events without photos are still returned
						// here, as events with an empty photo list.
						result.Add(new OutputProfileEvent(eventInfo, directory.GetChildDirectory(eventInfo.DirectoryName).FullName));
					}
				}
			}

			return result;
		}
	}
}
