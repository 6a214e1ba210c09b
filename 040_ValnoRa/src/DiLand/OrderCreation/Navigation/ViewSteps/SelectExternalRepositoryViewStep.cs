/*
 * Lets the operator pick a fixed drive for the external repository, and is shown only when the
 * application runs from a path starting with "C:". AddOptions lists each ready fixed drive that
 * holds the application directory or has more than 60 GiB in total, each labelled with its free
 * and total space. SelectOption turns the chosen drive into Settings.ExternalRepositoryDirectory,
 * commits it through its own unit of work and then moves the navigator to the next view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ValnoRa.Base;
using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain;
using DevExpress.Xpo;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class SelectExternalRepositoryViewStep : SelectOptionViewStep
    {
        public SelectExternalRepositoryViewStep()
        {
            Title = "S_Views_SelectExternalRepository_Title";
        }

        protected override void AddOptions(Action<Option> add)
        {
            ICollection<DriveInfo> readyDrives = IOUtils.GetReadyDrives(DriveType.Fixed);

            DriveInfo rootDrive = null;
            string currentDirectory = AppDomain.CurrentDomain.BaseDirectory;
            // Finds the drive whose root matches the root of the application directory, compared
            // case-insensitively, so that drive is offered whatever its size.
            foreach (DriveInfo drive in readyDrives)
            {
                if (Path.GetPathRoot(currentDirectory).Equals(drive.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                {
                    rootDrive = drive;
                    break;
                }
            }

            foreach (DriveInfo readyDrive in readyDrives)
            {
                try
                {
                    // Sizes are in GiB, and Convert.ToInt32 later rounds them to the nearest whole
                    // number, so 123.6 GiB free shows as 124.
                    double freeSpace = readyDrive.TotalFreeSpace / (Math.Pow(1024, 3));
                    double totalSpace = readyDrive.TotalSize / (Math.Pow(1024, 3));

                    // The match is by reference, so only the very object found by the first loop
                    // counts as the application drive.
                    if (ReferenceEquals(readyDrive, rootDrive) || totalSpace > 60)
                    {
                        ButtonContentContext context = new ButtonContentContext(readyDrive.Name);
                        context.Content = ViewNavigator.ViewState.LocManager.GetString("S_Views_SelectExternalRepository_FreeSpace", Convert.ToInt32(freeSpace), Convert.ToInt32(totalSpace));

                        add(new Option(context, readyDrive));
                    }
                }
                catch (Exception ex)
                {
                    // A drive that fails while being queried is logged and left out, and the
                    // remaining drives are still listed.
                    Logger.Error(ex);
                }
            }
        }

        protected override bool Display()
        {
            string currentDir = AppDomain.CurrentDomain.BaseDirectory;

            return currentDir.StartsWith("C:");
        }

        protected override void SelectOption(object argument)
        {
            using (UnitOfWork unitOfWork = new UnitOfWork())
            {
                Settings settings = Settings.GetSettings(unitOfWork);

                DriveInfo driveInfo = (DriveInfo)argument;
                string currentDirectory = AppDomain.CurrentDomain.BaseDirectory;

                // Example: an application directory named Kiosk and a chosen drive D:\ give
                // D:\Kiosk Data. Choosing the application's own drive stores an empty string
                // instead.
                if (!Path.GetPathRoot(currentDirectory).Equals(driveInfo.RootDirectory.FullName, StringComparison.OrdinalIgnoreCase))
                {
                    string directoryName = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Name;
                    settings.ExternalRepositoryDirectory = Path.Combine(driveInfo.RootDirectory.FullName, directoryName + " Data");
                }
                else
                {
                    settings.ExternalRepositoryDirectory = String.Empty;
                }

                unitOfWork.CommitChanges();
            }

            ViewNavigator.ActivateNextView();
        }
    }
}
