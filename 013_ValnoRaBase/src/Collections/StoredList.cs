/*
 * A list kept in an XML file. The constructor loads it, Reload re-reads it and Save writes it
 * back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValnoRa.Base.IO;
using ValnoRa.Base.Logging;

namespace ValnoRa.Base.Collections
{
	public class StoredList<T> : List<T>
	{
		private readonly string path;
		private bool loaded;
		public StoredList(string path)
		{
			this.path = path;
			Reload();
		}
		/// <summary>
		/// The file is read into a separate list first. A read error is logged, leaves the current
		/// contents and keeps loaded false. A missing file gives an empty list.
		/// </summary>
		public void Reload()
		{
			try
			{
				var list = new List<T>();
				if (File.Exists(path))
					list = SerializationUtils.DeserializeFromXmlFile<List<T>>(path);
				Clear();
				AddRange(list);
				loaded = true;
			}
			catch (Exception ex)
			{
				LogManager.GenericLogger.Error(ex);
			}
		}

		public void Save()
		{
			// A stored file that could not be read is kept aside rather than lost.
			if (!loaded && File.Exists(path))
				File.Copy(path, path + ".bak", true);
			SerializationUtils.SerializeToXmlFile(new List<T>(this), path);
			// Later saves then no longer overwrite the backup.
			loaded = true;
		}
	}
}
