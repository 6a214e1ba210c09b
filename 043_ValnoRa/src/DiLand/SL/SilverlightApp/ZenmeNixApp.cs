/*
 * Holds one shared ZenmeNixAppCoreBase; the first non-null assignment sticks and any later set
 * throws InvalidOperationException.
 */
using System;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    public static class DiLandApp
    {
        private static ZenmeNixAppCoreBase core;
        public static ZenmeNixAppCoreBase Core
        {
            get { return core; }
            set
            {
                if (core == null)
                    core = value;
                else
                    throw new InvalidOperationException();
            }
        }
    }
}
