using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using ValnoRa.DiLand.SL.SilverlightApp;
using ValnoRa.DiLand.SL.SilverlightApp.Domain;
using Xunit;

namespace SLApp.Tests
{
	[Collection("Repository")]
	public class ThemeTests
	{
		// The composition products' theme step (SelectProductThemeViewStep) offers the themes the
		// program's core reads from the repository in the helper's base folder (its BasePath beside
		// it, as in this output): with no saved themes, the shipped DefaultThemes.xml.
		[Fact]
		public void TheThemeStepOffersTheShippedTheme()
		{
			DiLandRepository.Current = new DiLandRepository(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PhotoBookPLUS"));
			var core = (ZenmeNixAppCoreBase)FormatterServices.GetUninitializedObject(Type.GetType("ValnoRa.ZenmeNix.SL.PhotoBookPLUS.ZenmeNixAppCore, PhotoBookPLUS", true));

			var theme = core.GetThemes().Single();
			Assert.Equal("Plain UseAllBackgrounds 0", theme.Name + " " + theme.BackgroundMode + " " + theme.Backgrounds.Count);
		}
	}
}
