using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using ValnoRa.DiLand.SL.SilverlightApp;
using Xunit;

namespace SLApp.Tests
{
	public class PackResourceTests
	{
		// The pack paths the code loads from its own assembly (WPF looks them up in lower case, XAML
		// as .baml): ImportPhotosView, OrderSummaryView and MessageView load their XAML themselves, and
		// PhotoItem shows the error and not-yet-loaded images.
		[Fact]
		public void ViewsAndImagesTheCodeLoadsAreBuiltUnderThePathsItNames()
		{
			var assembly = typeof(ImageCorrection).Assembly;
			using (var reader = new ResourceReader(assembly.GetManifestResourceStream(assembly.GetName().Name + ".g.resources")))
			{
				var built = new HashSet<string>(reader.Cast<DictionaryEntry>().Select(x => (string)x.Key));
				Assert.Subset(built, new HashSet<string> { "navigation/views/importphotosview.baml", "navigation/views/ordersummaryview.baml",
					"navigation/views/messageview.baml", "error.png", "notyetloadedimage.png" });
			}
		}
	}
}
