using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Linq;
using IXVONO.Launchpad;
using Xunit;

[assembly: Xunit.TestFramework("WpfStandInFramework", "Launchpad.Tests")]

namespace Launchpad.Tests
{
	public class LaunchpadTests
	{
		static LaunchpadTests()
		{
			WpfStandIn.Install();
		}

		[Fact]
		public void ALanguageChoiceRewritesTheDefaultAndPartyPrintCopiesItsConfiguration()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")), res = Path.Combine(dir, "Res");
			Directory.CreateDirectory(Path.Combine(res, "Configurations", "PartyPrint"));
			File.WriteAllText(Path.Combine(res, "app_supported_langs.xml"), "<supported_langs>"
				+ "<lang><default>True</default><langincluded>False</langincluded><iso_name>fr-FR</iso_name></lang>"
				+ "<lang><default>False</default><langincluded>False</langincluded><iso_name>en-US</iso_name></lang>"
				+ "</supported_langs>");
			File.WriteAllText(Path.Combine(res, "Configurations", "PartyPrint", "AppSettings.xml"), "<settings />");
			string cwd = Environment.CurrentDirectory;
			Environment.CurrentDirectory = dir;
			try
			{
				// The windows' handlers work on ./Res; they are run without their windows (no WPF here).
				// The language handler rewrites the file, then restarts the program: it stops there,
				// the restart not run (the test's domain has no program to start again).
				var restart = Assert.Throws<TargetInvocationException>(() => Run("Language", "btnEnglish_Click", null, null));
				Assert.Equal("Restart", restart.InnerException.TargetSite.Name);
				Run("PartyPrintMode", "applyPartyPrint");
			}
			finally
			{
				Environment.CurrentDirectory = cwd;
			}
			var langs = XDocument.Load(Path.Combine(res, "app_supported_langs.xml")).Root.Elements("lang");
			Assert.Equal(new[] { "fr-FR:False:True", "en-US:True:True" },
				langs.Select(l => l.Element("iso_name").Value + ":" + l.Element("default").Value + ":" + l.Element("langincluded").Value));
			Assert.Equal("<settings />", File.ReadAllText(Path.Combine(res, "AppSettings.xml")));
		}

		private static void Run(string window, string method, params object[] args)
		{
			Type type = typeof(Settings).Assembly.GetType("IXVONO.Launchpad." + window);
			type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(FormatterServices.GetUninitializedObject(type), args);
		}

		[Fact]
		public void ThePasswordDialogChecksTheAdministratorPasswordOfTheShippedSettings()
		{
			// As dPassword reads it when made (here without its window), from Res/AppSettings.xml beside the program.
			object dialog = FormatterServices.GetUninitializedObject(typeof(dPassword));
			typeof(dPassword).GetMethod("getSystemPassword", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, null);
			Assert.Equal("1234", typeof(dPassword).GetField("SystemPassword", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog));
		}

		[Fact]
		public void SupportedLangsKeepIncludedLanguagesAndTakeTheDefault()
		{
			string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
			File.WriteAllText(file, "<supported_langs>"
				+ "<lang><default>False</default><langincluded>True</langincluded><iso_name>en-US</iso_name></lang>"
				+ "<lang><default>True</default><langincluded>True</langincluded><iso_name>fr-FR</iso_name></lang>"
				+ "<lang><default>False</default><langincluded>False</langincluded><iso_name>de-DE</iso_name></lang>"
				+ "</supported_langs>");
			// The constructor asks WPF whether it runs in the designer (no WPF under Mono), so the
			// collection is made without it and Load reads the file as the constructor would.
			Type t = typeof(Settings).Assembly.GetType("IXVONO.Launchpad.SupportedLangs");
			object langs = FormatterServices.GetUninitializedObject(t);
			typeof(ObservableCollection<SupportedLang>).GetConstructor(Type.EmptyTypes).Invoke(langs, null);
			t.GetField("file", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(langs, new FileInfo(file));
			t.GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(langs, null);
			var list = (Collection<SupportedLang>)langs;
			Assert.Equal(new[] { "en-US", "fr-FR" }, new[] { list[0].CultureInfo.Name, list[1].CultureInfo.Name });
			Assert.Equal(2, list.Count);
			Assert.Equal("fr-FR", ((SupportedLang)t.GetProperty("DefaultLang").GetValue(langs)).CultureInfo.Name);
			Assert.Same(list[1], t.GetProperty("SelectedLang").GetValue(langs));
		}
	}
}
