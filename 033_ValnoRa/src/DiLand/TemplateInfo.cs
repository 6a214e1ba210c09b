/*
 * Holds a template's name, description and optional TemplateManager, and orders templates by
 * description when sorted.
 */
#region Using

using System;
using System.Xml.Serialization;
using System.Drawing.Text;
using System.Drawing.Imaging;
using ValnoRa.Common;

#endregion

namespace ValnoRa.DiLand
{
	#region TemplateManager

	public sealed class TemplateInfo : IComparable
	{
		
		/// <summary>
		/// Leaves the manager null.
		/// </summary>
		public TemplateInfo(string name, string description) : this(name, description, null)
		{
		}
		private string name = string.Empty;
		private string description = string.Empty;
		private TemplateManager tm = null;
		
		public TemplateInfo(string name, string description, TemplateManager tm)
		{
			this.name = name;
			this.description = description;
			this.tm = tm;
		}

		public string Name
		{
			get { return this.name; }
		}

		public string Description
		{
			get { return this.description; }
		}
		
		public TemplateManager TemplateManager
		{
			get { return this.tm; }
		}

		/// <summary>
		/// Compares descriptions without regard to case; a null argument, or one that is not a
		/// TemplateInfo, compares as equal (0) instead of throwing.
		/// </summary>
		public int CompareTo(object obj)
		{
			TemplateInfo t = (obj as TemplateInfo);
			if (t == null)
				return 0;
			return string.Compare(this.description, t.Description, true);
		}
	}
	#endregion

}
