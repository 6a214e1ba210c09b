/*
 * Loads gadgets from a text file in ISO-8859-15, one per line, into a collection keyed by each
 * gadget's Nome. Lines that do not start with "[" are ignored. Save writes each gadget's ToString
 * on its own line, so a saved file can be loaded again.
 */
using System.Collections.ObjectModel;
using System;
using System.IO;
using System.Text;

namespace Com.Calmelio
{
	public class GadgetList : KeyedCollection<string, Gadget>
	{
		public GadgetList(string fileName) 
		{
			var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read); 
			var sr = new StreamReader(fs, Encoding.GetEncoding("iso-8859-15"));
			var i = 0;
			try
			{
				while (!sr.EndOfStream)
				{
					string line = sr.ReadLine();
					if (line.StartsWith("["))
					{
                        // A gadget that fails to parse is logged and skipped rather than stopping
                        // the load. This also covers a second gadget with the same Nome, because
                        // Add throws on a duplicate key.
                        try
                        {
                            Add(new Gadget(line));
                        }
                        catch (Exception ex)
                        {
                            ValnoRa.Base.Logging.LogManager.GenericLogger.Error("Errore in lettura di gadget.ini", ex);
                        }
					}
					i++;
				}
			}
			catch (Exception ex)
			{
				// Only failures outside the per-gadget handler reach this point, for example a
				// read error on the stream.
				throw new ApplicationException("Errore nella riga " + (Count + 1), ex);
			}
			finally
			{
				sr.Close();
			}
		}

		/// <summary>
		/// FileMode.Create replaces any existing file. Gadgets are written in collection order, one
		/// line each.
		/// </summary>
		public void Save(string fileName)
		{
			var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write);
			var sw = new StreamWriter(fs, Encoding.GetEncoding("iso-8859-15"));
            foreach (Gadget item in this)
                sw.WriteLine(item.ToString());
			sw.Close();
			fs.Close();
		}

		public override string ToString()
		{
			string str = "";
            foreach (Gadget g in this)
			{
				str += g.ToString() + "\r";
			}
			return str;
		}

		protected override string GetKeyForItem(Gadget item)
		{
			return item.Nome;
		}
	}
}
