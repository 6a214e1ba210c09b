/*
 * Builds one selectable option per event folder and stores the chosen event's media group in the
 * view state, asking for a password first when the event has one. Options come either from the
 * local events cache or from the events directory itself, depending on whether the two hold the
 * same number of folders. Icon, image and password are read per folder, and the option argument
 * carries the media group and the password.
 */
using System.Linq;
using System.Windows;
using ValnoRa.Base;
using ValnoRa.Base.Imaging;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.OrderCreation.Helpers;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;
using Helper = ValnoRa.DiLand.OrderCreation.Helpers.Helper;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectEventViewStep : SelectOptionViewStep
    {
        public SelectEventViewStep()
        {
            this.Title = "S_Views_SelectEvent_Title";
        }

        protected override void AddOptions(System.Action<Option> add)
        {
            var eventsDirectory = DiLandApp.Core.GetEventsDirectory();

            // A missing or absent events directory yields an empty option list.
            if (eventsDirectory == null || !eventsDirectory.Exists)
            {
                return;
            }

            var photoAcceptor = Helper.GetDrariNooryMediaGroupAcceptor(false);
            var eventRootDirectory = DiLandApp.Core.FileSystemEntries.LocalEventsCacheDirectory;
            // Only the counts are compared, not the names. With 5 event folders and 5 cached
            // folders the cache is searched, but with 5 and 3 the events directory is searched.
            var cacheAllEvents = eventsDirectory.GetDirectories("*").Count == eventRootDirectory.GetDirectories("*").Count;
            var searchInDirectory = cacheAllEvents ? eventRootDirectory : eventsDirectory;

            var state = ViewNavigator.ViewState;

            foreach (var directory in searchInDirectory.GetDirectories("*"))
            {
                var info = new EventInfo();
                // This is the same-named folder under the events directory. Only folders that
                // still exist there become options, even when iterating the cache.
                var eventDirectory = eventsDirectory.GetChildDirectory(directory.Name);

                if (eventDirectory.Exists)
                {
                    // Icon and Image are read from the iterated folder, which is the cache folder
                    // in cache mode. Password.txt, further down, always comes from the events
                    // folder.
                    var iconFile = directory.GetChildFile("Icon");
                    var imageFile = directory.GetChildFile("Image");
                    var maxImageDimensions = new Size(1000, 1000);
                    var content = new ButtonContentContext(directory.Name);

                    try
                    { 
                        // Each picture is opened resized against a 1000 by 1000 bound. A failure
                        // is logged and leaves that picture unset instead of dropping the event.
                        content.Icon = iconFile.Exists ? ImagingUtils.OpenResizedBitmapSource(iconFile.FullName, maxImageDimensions) : null;
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Error("Icon", ex);
                    }
                    try
                    {
                        content.Image = imageFile.Exists ? ImagingUtils.OpenResizedBitmapSource(imageFile.FullName, maxImageDimensions) : null;
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Error("Image", ex);
                    }
                    
                    var passwordFile = eventDirectory.GetChildFile("Password.txt");
                    // A missing or unreadable password file gives an empty string, which means the
                    // event is not protected.
                    info.Password = passwordFile.ReadAllTextOrDefault(string.Empty);

                    if (cacheAllEvents)
                    {
                        // The cached group gets both the event path and the cache path. The
                        // uncached group gets only the iterated path, which is the event folder
                        // itself.
                        info.MediaGroup = new CachedDrariNooryMediaGroup(state.Order, eventDirectory.FullName, directory.FullName, photoAcceptor);
                        add(new Option(content, info));
                    }
                    else
                    {
                        info.MediaGroup = new DrariNooryMediaGroup(state.Order, directory.FullName, photoAcceptor);
                        add(new Option(content, info));
                    }
                }
            }
        }

        protected override int GetMaxOptionsPerPage()
        {
            // Up to 8 event buttons are shown per page.
            return 8;
        }

        protected override void SelectOption(object argument)
        {
            var info = (EventInfo) argument;

            // MediaGroup is set before ActivateNextView, so the state already holds the chosen
            // group when navigation happens.
            var action = new System.Action(() =>
                                    {
                                        ViewNavigator.ViewState.MediaGroup = info.MediaGroup;
                                        ViewNavigator.ActivateNextView();
                                    });

            if (info.Password.HasContent())
            {
                // With a password, the action is handed to ExecuteProtectedAction together with
                // the view and the password rather than being run directly.
                ViewUtils.ExecuteProtectedAction(View, info.Password, action);
            }
            else
            {
                action();
            }
        }

        class EventInfo
        {
            internal MediaGroup MediaGroup { get; set; }
            internal string Password { get; set; }
        }
    }
}
