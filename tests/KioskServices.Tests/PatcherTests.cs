using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Draveza.XMLPatcher;
using KioskConfigurator.Plugin;
using Toolkit;
using Xunit;

namespace KioskServices.Tests
{
	public class PatcherTests
	{
		[Fact]
		public void PatchScriptIsWrittenAndChangesTheFileItNames()
		{
			string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			string conf = Path.Combine(dir, "Configuration.xml"), scriptFile = Path.Combine(dir, "Patcher.xml");
			File.WriteAllText(conf, "<Configuration><Application os='iOS' store='a'>Old</Application></Configuration>");

			var creator = new XMLPatcherFileCreator();
			creator.Start(scriptFile);
			creator.StartFileModification(conf);
			creator.AddChangeNodeValueAction("//Application[@os='iOS']", "New");
			creator.AddChangeAttributeAction("//Application[@os='iOS']", "store", "b");
			string script = creator.End();

			XElement file = XDocument.Load(scriptFile).Root.Element("File");
			Assert.Equal(conf, file.Attribute("path").Value);
			Assert.Equal(new[] { "ChangeNodeValue", "ChangeAttribute" }, file.Elements().Select(e => e.Name.LocalName));
			Assert.Equal("b", file.Element("ChangeAttribute").Attribute("newValue").Value);
			Assert.True(new CoreXMLPatcher().ExecuteScript(script));
			XElement app = XDocument.Load(conf).Root.Element("Application");
			Assert.Equal("New", app.Value);
			Assert.Equal("b", app.Attribute("store").Value);

			creator.Start(scriptFile);
			creator.StartFileModification(conf);
			creator.AddAddAction("/Configuration", "Wifi", "x", new Dictionary<string, string> { { "ssid", "K1" } }, true);
			creator.StartFileSystemActions();
			creator.AddCopyFile("a.txt", "b.txt");
			XElement root = XDocument.Parse(creator.End(false)).Root;
			XElement add = root.Element("File").Element("AddNode");
			Assert.Equal("True", add.Attribute("single").Value);
			Assert.Null(add.Element("Value"));
			Assert.Equal("K1", add.Element("Attributes").Element("Attribute").Attribute("value").Value);
			Assert.Equal("CopyFile", root.Element("FileSystem").Element("Action").Attribute("id").Value);
			Assert.False(new CoreXMLPatcher().ExecuteScript(root.ToString()));
		}
	}
}
