/*
 * Loads WPF ResourceDictionary objects from a loose XAML file or from compiled resources in an
 * assembly. For the assembly route, it lists the keys of the assembly's .g.resources stream, where
 * compiled XAML sits under lowercase .baml names. A dictionary is loaded through a component URI
 * only when that entry exists; otherwise null is returned.
 */
namespace ValnoRa.Base.Utils {
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Reflection;
	using System.Resources;
	using System.Windows;
	using System.Windows.Markup;
	using System.Xml;

	public static class ResourceUtils {
		#region Public Methods and Operators

		public static ResourceDictionary GetResourceDictionaryFromFile(string path) {
			using (var xmlReader = XmlReader.Create(path)) {
				// The file's root element must be a ResourceDictionary, or the cast throws.
				return (ResourceDictionary)XamlReader.Load(xmlReader);
			}
		}

		public static ResourceDictionary GetResourceDictionaryOrNull(IEnumerable<string> resources, string assemblyName, string name) {
			// Replace runs before ToLower, so only a lowercase .xaml extension is changed.
			// Example: Themes/Dark.xaml is looked up as themes/dark.baml and loaded from
			// /Asm;component/Themes/Dark.xaml. This overload takes a key list already read, for
			// example by GetResourceNames.
			string bamlName = name.Replace(".xaml", ".baml").ToLower(CultureInfo.InvariantCulture);
			if (resources.Contains(bamlName)) {
				string uriString = @"/" + assemblyName + ";component/" + name;

				return (ResourceDictionary)Application.LoadComponent(new System.Uri(uriString, System.UriKind.Relative));
			}

			return null;
		}

		public static ResourceDictionary GetResourceDictionaryOrNull(Assembly assembly, string name) {
			string bamlName = name.Replace(".xaml", ".baml").ToLower(CultureInfo.InvariantCulture);
			if (GetResourceNames(assembly).Contains(bamlName)) {
				string uriString = @"/" + assembly.GetName().Name + ";component/" + name;

				return (ResourceDictionary)Application.LoadComponent(new System.Uri(uriString, System.UriKind.Relative));
			}

			return null;
		}

		public static IEnumerable<string> GetResourceNames(Assembly assembly) {
			// Opens the stream named after the assembly plus .g.resources, and an assembly without
			// it yields an empty array.
			string resourceName = assembly.GetName().Name + ".g.resources";
			using (var stream = assembly.GetManifestResourceStream(resourceName)) {
				if (stream == null) {
					return new string[0];
				}

				// The keys are copied into an array before the reader and stream are disposed.
				using (var resourceReader = new ResourceReader(stream))
					return resourceReader.Cast<DictionaryEntry>()
						.Select(entry => (string)entry.Key)
						.ToArray();
			}
		}

		#endregion
	}
}
