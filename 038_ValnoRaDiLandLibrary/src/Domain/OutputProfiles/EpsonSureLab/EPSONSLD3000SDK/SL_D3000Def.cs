/*
 * Fixed SL-D3000 settings: the supported paper surfaces with their device and application codes,
 * the busy threshold, and the 360 resolution.
 */
using System;
using System.Linq;
using System.Windows;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.EpsonSureLab.EPSONSLD3000SDK
{
    static class SL_D3000Def
    {
        public const string MODEL_NAME = "SL-D3000";
        private const string REG_SUBKEY = @"Software\EPSON\EPSON SL-D3000";

        public static String ModelName
        {
            get { return MODEL_NAME; }
        }

        public static PaperDef[] Papers
        {
            // Builds a new array on every read, so callers may change the entries without
            // affecting others. Application surfaces 1 and 2 are each shared by two device codes.
            get
            {
                return
                    new[]
                        {
                            new PaperDef {SysSurface = 0, AppSurface = 1, SurfaceName = "Glossy", ColorProfile = ""},
                            new PaperDef {SysSurface = 16, AppSurface = 2, SurfaceName = "Luster", ColorProfile = ""},
                            new PaperDef {SysSurface = 32, AppSurface = 3, SurfaceName = "Matte", ColorProfile = ""},
                            new PaperDef {SysSurface = 48, AppSurface = 1, SurfaceName = "Local Glossy", ColorProfile = ""},
                            new PaperDef {SysSurface = 64, AppSurface = 2, SurfaceName = "Local Luster", ColorProfile = ""},
                        }
                ;
            }
        }
        public static int ReceivedCountLimit
        {
            get { return 30; } //Considered BUSY if more than 30
        }
        public static int Resolution
        {
            get { return 360; }
        }

        /// <summary>
        /// Searches linearly by device code and returns null when no entry matches; for example, 48
        /// yields "Local Glossy" and 8 yields null.
        /// </summary>
        public static PaperDef GetSurfaceFromSysID(int sysSurface)
        {
            return Papers.FirstOrDefault(p => p.SysSurface == sysSurface);
        }
    }
}
