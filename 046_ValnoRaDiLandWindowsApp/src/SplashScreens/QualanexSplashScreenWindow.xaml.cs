/*
 * Splash window whose properties read the application name and version from DiLandApp.Core, which
 * must be assigned before they are read.
 */
using System;
using System.Windows;

namespace ValnoRa.DiLand.WindowsApp.SplashScreens
{
    public partial class QualanexSplashScreenWindow : Window
    {
        public QualanexSplashScreenWindow()
        {
            InitializeComponent();
        }

        public String ApplicationName
        {
            get
            {
                return DiLandApp.Core.SystemSettings.ApplicationName;
            }
        }

        public String ApplicationVersion
        {
            get
            {
                // A Version of 2.1 yields "Version 2.1".
                return "Version " + DiLandApp.Core.Version;
            }
        }
    }
}
