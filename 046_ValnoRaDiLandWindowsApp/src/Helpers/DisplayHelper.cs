/*
 * Manages the display list stored in the application's displays file. It reads the list, filters
 * the active entries, shows an identification window on each display, and synchronises the list
 * with the screens attached now. When a custom displays file exists, it replaces the filtered list
 * entirely.
 */
namespace ValnoRa.DiLand.WindowsApp.Helpers
{
    using ValnoRa.Base.Collections;
    using ValnoRa.DiLand.Library.Domain;
    using ValnoRa.DiLand.WindowsApp.Windows;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    public static class DisplayHelper
    {
        #region Methods

        public static IList<Display> GetActiveDisplays()
        {
            // Entries from the custom file are returned as stored, without the IsActive and
            // IsHidden filter applied to the main file.
            if (DiLandApp.Core.FileSystemEntries.CustomDisplaysFile.Exists)
            {
                return new StoredList<Display>(DiLandApp.Core.FileSystemEntries.CustomDisplaysFile.FullName);
            }
            return GetAllDisplays().Where(display => display.IsActive && !display.IsHidden).ToList();
        }
        public static Int32 CountActiveDisplays()
        {
            return GetActiveDisplays().Count;
        }
        public static StoredList<Display> GetAllDisplays()
        {
            return new StoredList<Display>(DiLandApp.Core.FileSystemEntries.DisplaysFile.FullName);
        }
        public static void IdentifyDisplays()
        {
            GetAllDisplays().ForEach(display => new DisplayIdentificationWindow(display).Show());
        }
        public static void UpdateDisplays()
        {
            // Screens are numbered from 1 in the order Screen.AllScreens reports them. Because
            // every entry is hidden first, entries with no attached screen stay hidden when the
            // list is saved.
            Int32 visualIdentification = 1;
            StoredList<Display> allDisplays = GetAllDisplays();
            allDisplays.ForEach(display => display.IsHidden = true);
            foreach (Screen screen in Screen.AllScreens)
            {
                // The working-area rectangle, as text, is a display's identity, so a screen whose
                // position or size changes gets a new entry and its old entry stays hidden.
                String screenId = screen.WorkingArea.ToString();
                Display matchedDisplay = allDisplays.FirstOrDefault(d => d.DisplayId.Equals(screenId, StringComparison.OrdinalIgnoreCase));
                if (matchedDisplay == null)
                {
                    // New entries default to a 3 by 3 grid with an interval of 10. A primary
                    // screen starts inactive and without order creation; any other screen starts
                    // active and with it.
                    matchedDisplay = new Display
                    {
                        DisplayId = screen.WorkingArea.ToString(),
                        IsActive = !screen.Primary,
                        SupportsOrderCreation = !screen.Primary,
                        Interval = 10,
                        Rows = 3,
                        Columns = 3,
                        Top = screen.WorkingArea.Top,
                        Left = screen.WorkingArea.Left,
                        Width = screen.WorkingArea.Width,
                        Height = screen.WorkingArea.Height
                    };
                    allDisplays.Add(matchedDisplay);
                }
                matchedDisplay.IsPrimary = screen.Primary;
                matchedDisplay.IsHidden = false;
                matchedDisplay.VisualIdentification = visualIdentification++;
            }
            allDisplays.Save();
        }

        #endregion Methods
    }
}
