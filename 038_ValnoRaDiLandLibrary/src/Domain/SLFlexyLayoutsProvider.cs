/*
 * Chooses the theme subfolder whose size name best matches the requested aspect ratio, then builds
 * page layouts from that folder's Theme.xml. The constructor fixes the folder once, and each
 * GetPageLayouts call reloads the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;

namespace ValnoRa.DiLand.Library.Domain
{
    public class SLFlexyLayoutsProvider : ValnoRa.ZenmeNix.Flexy.FlexyLayoutsProvider
    {
        private readonly string slThemeSizePath;
        private readonly double width, height;

        public SLFlexyLayoutsProvider(string slThemePath, double width, double height)
        {
            var themeSizeDirs = new ValnoRa.Base.IO.DirectoryInfoEx(slThemePath, true).GetDirectories("*");
            if (themeSizeDirs.Count > 0)
            {
                // A folder name such as "1024x768" gives a ratio of 1024/768 ≈ 1.333; a
                // non-numeric part makes double.Parse throw.
                var currentThemeSize = themeSizeDirs
                    .Select(x => new { Directory = x, Ratio = double.Parse(x.Name.Split('x').First()) / double.Parse(x.Name.Split('x').Last()) });

                var thisRatio = width / height;

                // The smallest ratio difference wins, and on a tie OrderBy keeps the first folder
                // in listing order.
                var theBestRatiodir = currentThemeSize.
                    OrderBy(x => Math.Abs(x.Ratio - thisRatio))
                    .First();

                slThemeSizePath = theBestRatiodir.Directory.FullName;
            }
            else
            {
                // Without size subfolders, Theme.xml is read from the theme root itself.
                slThemeSizePath = slThemePath;
            }
            this.width = width;
            this.height = height;
        }

        public override ICollection<ValnoRa.ZenmeNix.Flexy.FlexyPageLayout> GetPageLayouts()
        {
            string xmlThemeFile = Path.Combine(slThemeSizePath, "Theme.xml");

            XElement xeTheme = XElement.Load(xmlThemeFile);
            List<ValnoRa.ZenmeNix.Flexy.FlexyPageLayout> layouts = new List<ValnoRa.ZenmeNix.Flexy.FlexyPageLayout>();
            // Descendants also finds nested Layout elements, in document order.
            foreach (XElement xeLayout in xeTheme.Descendants("Layout"))
            {
                layouts.Add(new SLFlexyPageLayout(slThemeSizePath, xeLayout, width, height));
            }
            return layouts;
        }
    }
}
