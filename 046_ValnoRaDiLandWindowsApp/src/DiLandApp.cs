/*
 * Holds the application core that other code reads through DiLandApp.Core, settable only once.
 */
using System;

namespace ValnoRa.DiLand.WindowsApp
{
    public static class DiLandApp
    {
        private static DiLandAppCoreBase core;

        public static DiLandAppCoreBase Core
        {
            get
            {
                return core;
            }
            set
            {
                // Once a non-null core is held, any further assignment throws
                // InvalidOperationException.
                if (core == null)
                {
                    core = value;
                    return;
                }

                throw new InvalidOperationException();
            }
        }
    }
}
