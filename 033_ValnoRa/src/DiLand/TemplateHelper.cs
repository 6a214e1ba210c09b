/*
 * Locates template folders, each identified by a Template.xml inside, and hands out one
 * TemplateManager per template name from a static cache. Listing walks the immediate subfolders of
 * a templates directory and loads each through the cache. It then filters them with a callback and
 * returns TemplateInfo entries in sorted order.
 */
using System;
using System.IO;
using System.Collections;
using ValnoRa.Common;

namespace ValnoRa.DiLand
{
	public sealed class TemplateHelper
	{
		private delegate bool AcceptTemplateCallback(TemplateManager tm);

		/// <summary>
		/// Keyed by folder name alone and never cleared, so the first manager created for a name is
		/// returned on every later lookup, whatever templatesPath is passed.
		/// </summary>
		private static Hashtable templateManagerCache = new Hashtable();

		private TemplateHelper(){}

		public static string GetTemplateFilePath(string templatePath)
		{
			return Path.Combine(templatePath, "Template.xml");
		}

		public static bool IsTemplateValid(string templatePath)
		{
			if (Directory.Exists(templatePath))
			{
				string templateXmlFile = GetTemplateFilePath(templatePath);

				if (File.Exists(templateXmlFile))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Fills the cache as a side effect of listing every template; the list itself is
		/// discarded.
		/// </summary>
		public static void LoadTemplateManagerCache(string templatePath)
		{
			GetAllTemplates(templatePath);
		}

		/// <summary>
		/// Returns null for an invalid name or a folder without Template.xml; such misses are not
		/// cached, so they are checked on disk again next time.
		/// </summary>
		public static TemplateManager GetTemplateManager(string templatesPath, string templateName)
		{			
			TemplateManager tm = null;

			if (CommonHelper.IsValidString(templateName))
			{
				tm = templateManagerCache[templateName] as TemplateManager;

				if (tm == null)
				{
					string templatePath = Path.Combine(templatesPath, templateName);

					if (IsTemplateValid(templatePath))
					{
						tm = new TemplateManager(templatePath);
						templateManagerCache.Add(templateName, tm);
					}
				}			
			}

			return tm;
		}

		private static bool AcceptAllTemplates(TemplateManager tm)
		{
			return true;
		}

		private static bool AcceptCustomizableTemplates(TemplateManager tm)
		{
			return tm.Template.AcceptCustomBackImages || tm.Template.AcceptCustomMasks;
		}

		private static ArrayList GetTemplates(string templatesPath, AcceptTemplateCallback acceptTemplate)
		{
			ArrayList templates = new ArrayList();

			if (Directory.Exists(templatesPath))
			{
				foreach (string dir in Directory.GetDirectories(templatesPath))
				{					
					string dirName = new DirectoryInfo(dir).Name;
					TemplateManager tm = GetTemplateManager(templatesPath, dirName);

					if (tm != null && acceptTemplate(tm))
					{
						templates.Add(new TemplateInfo(dirName, tm.Template.Name, tm));
					}
				}

				// ArrayList.Sort with the default comparer orders entries by TemplateInfo's own
				// IComparable implementation.
				templates.Sort();
			}

			return templates;
		}

		public static ArrayList GetAllTemplates(string templatesPath)
		{
			return GetTemplates(templatesPath, new AcceptTemplateCallback(AcceptAllTemplates));
		}

		public static ArrayList GetCustomizableTemplates(string templatesPath)
		{
			return GetTemplates(templatesPath, new AcceptTemplateCallback(AcceptCustomizableTemplates));
		}
	}	
}
