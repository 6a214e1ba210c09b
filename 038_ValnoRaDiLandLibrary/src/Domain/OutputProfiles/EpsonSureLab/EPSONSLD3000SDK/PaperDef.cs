/*
 * Maps one paper surface's device code to the application's surface number, with display name and
 * colour profile.
 */
using System;
using System.Windows;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
    public class PaperDef
    {
        public int AppSurface { get; set; }
        public String ColorProfile { get; set; }
        public String SurfaceName { get; set; }
        public int SysSurface { get; set; }
    }
}
