/*
 * Walks every DiLand Studio V1 output profile stored through XPO and, for each one that has a
 * destination folder, deletes each immediate subdirectory of that folder that contains a child
 * file named IMPORTED, leaving every other subdirectory in place.
 */
using DevExpress.Xpo;
using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.DiLandStudioV1;

namespace ValnoRa.DiLand.Library.Jobs
{
    /// <summary>
    /// Jobs per la pulizia di orders importati in passato da Studio V1
    /// </summary>
    public class PurgeDiLandStudioV1ImportedOrdersJob : Job
    {
        protected override void OnExecute()
        {
            using (Session uow = new Session())
            {
                foreach (DiLandStudioV1OutputProfile outputProfile in new XPCollection<DiLandStudioV1OutputProfile>(uow))
                {
                    // Task #3715: Elimina directory degli ordini con file IMPORTED
                    if (string.IsNullOrEmpty(outputProfile.Destination) == false)
                    {
                        // Profiles whose destination is null or empty are skipped, so no directory
                        // is ever built from them.
                        DirectoryInfoEx dir = new DirectoryInfoEx(outputProfile.Destination, false);
                        foreach (DirectoryInfoEx d in dir.GetDirectories("*"))
                        {
                            // The directory's existence is checked before its IMPORTED marker file
                            // is looked up.
                            bool imported_file_exists = d.Exists && d.GetChildFile("IMPORTED").Exists;
                            if (imported_file_exists)
                            {
                                d.SafeDelete();
                            }
                        }
                    }
                }
            }
        }
    }
}
