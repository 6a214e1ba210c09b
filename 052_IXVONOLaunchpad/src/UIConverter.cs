/*
 * Provides one shared I18NConverter for the launchpad, created on first use of Instance with
 * double-checked locking. The private constructor passes the base class the Res folder and the
 * name "i18n".
 */
using System;
using System.IO;

namespace IXVONO.Launchpad
{
    /// <summary>
    /// 
    /// Singleton Version of I18NConverter
    /// 
    /// </summary>
    class UIConverter : IXVONO.I18N.I18NConverter
    {
        private static volatile UIConverter instance = null;
        private static object syncRoot = new object();

        public static UIConverter Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new UIConverter();
                    }
                }
                return UIConverter.instance;
            }
        }


        /// <summary>
        /// "Res" is relative, so it resolves against the current working directory when the
        /// converter is created.
        /// </summary>
        private UIConverter() : base(new DirectoryInfo("Res"), "i18n")
        { 
        }

    }
}
