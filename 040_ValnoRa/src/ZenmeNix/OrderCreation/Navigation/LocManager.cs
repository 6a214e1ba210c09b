/*
 * Loads localized texts into one merged ResourceDictionary and serves them by key. SelectLanguage
 * rebuilds the merged list in a fixed order: Italian, English, Italian again for Italian names,
 * then the requested language, with its two-letter prefix as a fallback. AddLanguage builds each
 * language's dictionary once, from XAML in the online folder when its file exists (else the
 * built-in folder), then adds Excel rows on top, and caches it. GetString resolves keys through
 * the merged resources, caches the raw texts, then formats and adjusts them. GetResources,
 * GetString and SelectLanguage lock on the instance.
 */
namespace ValnoRa.ZenmeNix.OrderCreation.Navigation
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Windows;
	using ValnoRa.Base;
	using ValnoRa.Base.IO;
	using ValnoRa.Base.Logging;
	using ValnoRa.Base.Utils;
	using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
	using ValnoRa.DiLand.WindowsApp;

	/// <summary>
	/// Gestisce il binding per un linguaggio specifico
	/// </summary>
	public class LocManager : ILocManager
	{
		/// <summary>
		/// Built dictionaries by language name; kept across SelectLanguage calls, so each
		/// language's files are read only once.
		/// </summary>
		private readonly Dictionary<string, ResourceDictionary> cache = new Dictionary<string, ResourceDictionary>();

		/// <summary>
		/// Raw texts per key, before any formatting; emptied by SelectLanguage because the merge
		/// order changes what a key resolves to.
		/// </summary>
		private readonly Dictionary<string, string> cacheOfStrings = new Dictionary<string, string>();

		private readonly ResourceDictionary resources = new ResourceDictionary();

		public LocManager()
		{
			var administratorLanguage = DiLandApp.Core.Settings.AdministratorLanguage;
			var selLanguage = DiLandApp.Core.SystemSettings.GetProps().GetProperty("Languages", administratorLanguage, administratorLanguage);
			this.SelectLanguage(selLanguage);
		}

		public string CurrentLanguage { get; private set; }

		/// <summary>
		/// Ottiene un dizionario per il linguaggio.
		/// </summary>
		public ResourceDictionary GetResources()
		{
			lock (this)
				return this.resources;
		}

		/// <summary>
		/// Ottiene il testo corrispondente a una chiave.
		/// </summary>
		/// <param name="stringId">Nome della chiave</param>
		public string GetString(string stringId, params object[] args)
		{
			lock (this)
			{
				try
				{
					if (string.IsNullOrEmpty(stringId)) return string.Empty;

					string str;
					if (!this.cacheOfStrings.TryGetValue(stringId, out str))
					{
						// Only "S_" keys are looked up, and any other key is its own text; a
						// missing "S_" key gives null, which is cached and becomes an empty string
						// below.
						str = stringId.StartsWith("S_") ? (string)this.resources[stringId] : stringId;
						this.cacheOfStrings[stringId] = str;
					}

					str = str ?? string.Empty;
					// Removes the space before a currency or number specifier, e.g. "{0: C}"
					// becomes "{0:C}", so string.Format applies it.
					str = str.Replace(": C}", ":C}").Replace(": N}", ":N}");

					if (IxvonoHelper.RequiresOnlyAlviVikPrinters)
					{
						str = str.Replace("RX-1", "ID600").Replace("RX1", "ID600");
					}

					if (args != null && args.Length > 0)
					{
						// A malformed format string throws here, and the catch below then returns
						// the key.
						str = str != null ? string.Format(str, args) : string.Empty;
					}

					// Runs after formatting, so a literal backslash-n inside the arguments also
					// becomes a line break.
					str = str.Replace("\\n", Environment.NewLine);

					if (DiLandApp.Core.SystemSettings.IsGalvorio && stringId.StartsWith("S_") && !stringId.StartsWith("S_Galvorio_Names"))
					{
						return str.ToLowerInvariant();
					}

					return str;
				}
				catch (Exception)
				{
					return stringId;
				}
			}
		}

		/// <summary>
		/// Seleziona il linguaggio quando viene avviata l'applicazione.
		/// </summary>
		public void SelectLanguage(string language)
		{
			lock (this)
			{
				this.cacheOfStrings.Clear();

				this.resources.MergedDictionaries.Clear();

				//Questa priam chiamata e' un fix, in quanto se Italiano la cultura generica utilizzata e' quella inglese.
				this.AddLanguage("it");
				// For a duplicate key, WPF uses the dictionary merged last, so later languages
				// win; "it-IT" merges it, en, it, it-IT.
				this.AddLanguage("en");
				if (language.StartsWith("it"))
				{
					this.AddLanguage("it");
				}

				bool translate = false;
				try
				{
					this.AddLanguage(language);
					// An empty dictionary for the full name counts as no translation, just as an
					// exception does.
					translate = this.resources.MergedDictionaries[this.resources.MergedDictionaries.Count - 1].Count == 0;
				}
				catch
				{
					translate = true;
				}

				if (translate)
				{
					try
					{
						// If the full name yields no texts or adding it throws, the first two letters are tried as the
						// base language; a name shorter than two characters throws here too, and
						// that is ignored.
						this.AddLanguage(language.Substring(0, 2));
					}
					catch
					{
					}
				}

				this.CurrentLanguage = language;
			}
		}

		private void AddLanguage(string language)
		{
			if (string.IsNullOrEmpty(language)) return;

			ResourceDictionary dictionary;

			if (!this.cache.TryGetValue(language, out dictionary))
			{
				dictionary = new ResourceDictionary();

				var fileName = language + ".xaml";

				var onlineDirectory = DiLandApp.Core.FileSystemEntries.OnlineXamlLocalizationDirectory;
				var onlineFile = onlineDirectory.GetChildFile(fileName);
				var builtInFile = DiLandApp.Core.FileSystemEntries.XamlLocalizationDirectory.GetChildFile(fileName);

				// The online folder is chosen when its file exists; otherwise the built-in folder
				// is used.
				if (onlineFile.Exists)
				{
					this.AddLanguageFromXamlExternalFile(language, onlineDirectory, dictionary);
				}
				else
				{
					this.AddLanguageFromXamlExternalFile(language, DiLandApp.Core.FileSystemEntries.XamlLocalizationDirectory, dictionary);
				}

				// Excel rows are added after the XAML, so they replace texts with the same key;
				// empty cells leave the XAML text in place.
				this.AddLanguageFromExcel(language, dictionary);

				this.cache[language] = dictionary;
			}

			this.resources.MergedDictionaries.Add(dictionary);
		}

		private void AddLanguageFromExcel(string language, ResourceDictionary dictionary)
		{
			try
			{
				var excelFile = DiLandApp.Core.FileSystemEntries.ExcelLocalizationDirectory.GetChildFile(language + ".xlsx");
				if (!excelFile.Exists) return;

				var ds = ExcelUtils.GetDataSet(excelFile.FullName);

				var dt = ds.Tables[language];
				if (dt == null) return;

				// The sheet must be named after the language and have both a "Key" column and a
				// column with the language name.
				if (!dt.Columns.Contains("Key") || !dt.Columns.Contains(language)) return;

				foreach (DataRow row in dt.Rows)
				{
					var key = row["Key"].ToString();
					var localizedValue = row[language].ToString();

					if (localizedValue.HasContent())
					{
						dictionary[key] = localizedValue;
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(this).Error(ex);
			}
		}

		private void AddLanguageFromXamlExternalFile(string language, DirectoryInfoEx directory, ResourceDictionary dictionary)
		{
			try
			{
				if (!directory.Exists) return;

				var file = directory.GetChildFile(language + ".xaml");
				if (!file.Exists) return;

				var xml = file.ReadAllText();
				// Turns the prefixed attribute into a plain one, so it can be read by the name
				// "x_Key" below.
				xml = xml.Replace("x:Key", "x_Key");

				var xDocument = System.Xml.Linq.XDocument.Parse(xml);

				foreach (var element in xDocument.Root.Elements())
				{
					// An element without the key attribute throws here, and the entries read
					// before it stay in the dictionary.
					var key = element.Attribute("x_Key").Value;
					var text = element.Value;
					text = text.Replace("\\n", Environment.NewLine);
					dictionary[key] = text;
				}
			}
			catch (Exception ex)
			{
				LogManager.GetLogger(this).Error(ex);
			}
		}
	}
}
