using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Draveza.XMLPatcher;
using KioskConfigurator.Plugin;
using Xunit;

namespace KioskServices.Tests
{
	public class PatcherTests
	{
		[Fact]
		public void PatchScriptChangesTheNodeValueItNames()
		{
			// As the Wi-Fi model's smartphone-app choice builds and runs it (GetDravezaXmlPatcherScript).
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string conf = Path.Combine(dir, "Configuration.xml");
			File.WriteAllText(conf, "<Configuration><Application os='iOS'>Old</Application><Application os='Android'>Old</Application></Configuration>");

			var creator = new XMLPatcherFileCreator();
			creator.Start(Path.Combine(dir, "Patcher.xml"));
			creator.StartFileModification(conf);
			creator.AddChangeNodeValueAction("//Application[@os='iOS']", "New");

			Assert.True(new CoreXMLPatcher().ExecuteScript(creator.End(false)));
			Assert.Equal(new[] { "New", "Old" }, XDocument.Load(conf).Root.Elements().Select(e => e.Value));
		}
	}
}
