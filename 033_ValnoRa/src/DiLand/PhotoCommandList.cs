/*
 * Keeps an ordered list of PhotoCommand items and turns it into compact XML and back by reflection
 * over each command's read-write properties. The XML has a CC root with one C element per command;
 * C carries N (type name), R (rectangle) and RT (region type), and each property is a P child with
 * N (name) and V (value). Type names are stored without the common DotImage namespace prefix and
 * are rebuilt against the Atalasoft.dotImage assembly when loaded.
 */
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Drawing;
using System.Reflection;

using Atalasoft.Imaging.ImageProcessing;

using ValnoRa.Common;

namespace ValnoRa.DiLand
{
	/// <summary>
	/// Summary description for PhotoCommandList.
	/// </summary>
	public sealed class PhotoCommandList : ArrayList
	{
		public static PhotoCommandList LoadFromFile(string path)
		{
			string content = null;
			using (StreamReader reader = new StreamReader(path))
			{
				content = reader.ReadToEnd();
			}
			return LoadFromString(content);
		}

		public static PhotoCommandList LoadFromString(string commands)
		{
			return ConvertStringToCommands(commands);
		}

		/// <summary>
		/// Strips the prefix everywhere in the text, so
		/// "Atalasoft.Imaging.ImageProcessing.Transforms.RotateCommand" is stored as
		/// "Transforms.RotateCommand".
		/// </summary>
		private static string PurgeCommandsString(string commands)
		{
			return commands.Replace("Atalasoft.Imaging.ImageProcessing.", string.Empty);
		}

		/// <summary>
		/// Only properties that can be both read and written, and that are not null, are written. A
		/// RegionOfInterest is written with an empty V and so comes back as null. Colors and
		/// rectangles use CommonHelper's string forms; everything else uses Convert.ToString.
		/// </summary>
		private static string ConvertCommandsToString(ArrayList commands)
		{
			string res;
			using (StringWriter writer = new StringWriter())
			{
				XmlTextWriter xWriter = new XmlTextWriter(writer);
				xWriter.WriteStartElement("CC");
				foreach(PhotoCommand cmd in commands)
				{
					ImageCommand imgCmd = cmd.ImageCommand;
					xWriter.WriteStartElement("C");
					xWriter.WriteAttributeString("N", imgCmd.GetType().FullName);
					xWriter.WriteAttributeString("R", CommonHelper.ConvertRectangleToString(cmd.Rectangle));
					xWriter.WriteAttributeString("RT", Convert.ToString(cmd.RegionType));
					Type type = imgCmd.GetType();
					foreach(PropertyInfo pi in type.GetProperties())
					{
						if (pi.CanWrite && pi.CanRead) 
						{
							object value = pi.GetValue(imgCmd, null);
							if (value != null)
							{
								xWriter.WriteStartElement("P");
								xWriter.WriteAttributeString("N", pi.Name );
								string strValue = string.Empty;
								if (pi.PropertyType != typeof(RegionOfInterest))
								{
									if (pi.PropertyType == typeof(Color))
									{
										strValue = CommonHelper.ConvertColorToString((Color)value);
									}
									else if (pi.PropertyType == typeof(Rectangle))
									{
										strValue = CommonHelper.ConvertRectangleToString((Rectangle)value);
									}
									else
									{
										strValue = Convert.ToString(value);
									}
								}
								xWriter.WriteAttributeString("V", strValue);
								xWriter.WriteEndElement();
							}
						}
					}
					xWriter.WriteEndElement();
				}
				xWriter.WriteEndElement();
				xWriter.Flush();
				res = PurgeCommandsString(writer.ToString());
			}
			return res;
		}

		/// <summary>
		/// Skips any node whose type can't be found or isn't an ImageCommand, and ignores property
		/// names the type lacks. A node missing N, V, R or RT throws instead.
		/// </summary>
		private static PhotoCommandList ConvertStringToCommands(string commands)
		{
			PhotoCommandList res = new PhotoCommandList();
			XmlDocument doc = new XmlDocument();
			// Without a resolver, no external DTD or entity is fetched while parsing.
			doc.XmlResolver = null;
			doc.LoadXml(commands);
			foreach (XmlNode node in doc.DocumentElement.ChildNodes)
			{
				string comName = node.Attributes["N"].Value;
				// Restores the prefix that PurgeCommandsString removed and names the assembly;
				// "Transforms.RotateCommand" becomes
				// "Atalasoft.Imaging.ImageProcessing.Transforms.RotateCommand,
				// Atalasoft.dotImage".
				string fullComName = String.Format("Atalasoft.Imaging.ImageProcessing.{0}, Atalasoft.dotImage", comName);
				Type type = Type.GetType(fullComName);
				if (type != null)
				{
					ImageCommand imgCmd = Activator.CreateInstance(type) as ImageCommand;
					if (imgCmd != null)
					{
						foreach(XmlNode pNode in node.ChildNodes)
						{
							string pName = pNode.Attributes["N"].Value;
							string value = pNode.Attributes["V"].Value;
							PropertyInfo pi = type.GetProperty(pName);
							if (pi != null)
							{
								object pValue = null;
								if (pi.PropertyType.IsEnum)
								{
									// Enum names are matched case-insensitively.
									pValue = Enum.Parse(pi.PropertyType, value, true);
								}
								else
								{
									if (pi.PropertyType != typeof(RegionOfInterest))
									{
										if (pi.PropertyType == typeof(Color))
										{
											pValue = CommonHelper.ConvertStringToColor(value);
										}
										else if (pi.PropertyType == typeof(Rectangle))
										{
											pValue = CommonHelper.ConvertStringToRectangle(value);
										}
										else
										{
											pValue = Convert.ChangeType(value, pi.PropertyType);
										}
									}
								}
								pi.SetValue(imgCmd, pValue, null);
							}
						}
						Rectangle rectangle = CommonHelper.ConvertStringToRectangle(node.Attributes["R"].Value);
						PhotoCommandRegionType regionType = 
							(PhotoCommandRegionType)Enum.Parse(typeof(PhotoCommandRegionType), node.Attributes["RT"].Value);
						PhotoCommand cmd = new PhotoCommand(imgCmd, rectangle, regionType);
						res.Add(cmd);
					}
				}
			}
			return res;
		}

		public PhotoCommandList()
		{
		}

		/// <summary>
		/// Copies element references only; the new list shares the same PhotoCommand objects.
		/// </summary>
		public PhotoCommandList(ICollection c)
			: base(c)
		{
		}

		/// <summary>
		/// Overwrites any existing file with the XML plus a trailing newline.
		/// </summary>
		public void SaveToFile(string path)
		{
			using (StreamWriter writer = new StreamWriter(path, false))
			{
				writer.WriteLine(this.ToString());
			}
		}

		public override string ToString()
		{
			return ConvertCommandsToString(this);
		}
	}
}
