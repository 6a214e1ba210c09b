using System;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using ValnoRa.DiLand;
using Xunit;

namespace OrderLibrary.Tests
{
	public class ZipTests
	{
		// Many zip writers list a nested file without an entry of its own for the folder; the
		// unzip makes the folder.
		[Fact]
		public void UnZipMakesTheFoldersOfNestedFilesWithoutDirectoryEntries()
		{
			string root = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
			string zip = Path.Combine(root, "products.zip"), dest = Directory.CreateDirectory(Path.Combine(root, "out")).FullName;
			using (ZipOutputStream s = new ZipOutputStream(File.Create(zip)))
			{
				foreach (string name in new[] { "Products.xml", "Templates/Book/Template.xml" })
				{
					byte[] data = Encoding.UTF8.GetBytes("<" + Path.GetFileNameWithoutExtension(name) + " />");
					s.PutNextEntry(new ZipEntry(name));
					s.Write(data, 0, data.Length);
				}
			}

			ZipHelper.UnZip(zip, dest);

			Assert.Equal("<Products />", File.ReadAllText(Path.Combine(dest, "Products.xml")));
			Assert.Equal("<Template />", File.ReadAllText(Path.Combine(dest, "Templates", "Book", "Template.xml")));
			Directory.Delete(root, true);
		}
	}
}
