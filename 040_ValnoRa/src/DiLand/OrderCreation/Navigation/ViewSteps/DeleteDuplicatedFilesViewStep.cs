/*
 * Removes duplicate files from one directory by grouping its files on their Hash() value and
 * keeping one file per group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoRa.Base.IO;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    internal class DeleteDuplicatedFilesViewStep : ExecuteRelayJobViewStep
    {
        private readonly DirectoryInfoEx directory;

        public DeleteDuplicatedFilesViewStep(DirectoryInfoEx directory)
        {
            this.directory = directory;
        }

        protected override void OnExecute()
        {
            var duplicateFiles = directory.GetFiles("*")
                .GroupBy(x => x.Hash());

            // With three files sharing a hash, Skip(1) keeps the first one that GetFiles returned
            // and deletes the other two. Which file survives therefore depends on the enumeration
            // order.
            foreach (var fileGroup in duplicateFiles)
                foreach (var file in fileGroup.Skip(1).ToList())
                {
                    try
                    {
                        file.SafeDelete();
                    }
                    catch (Exception ex)
                    {
                        // A failed delete is logged and the loop goes on, so one locked file does
                        // not stop the others from being removed.
                        Logger.Error(ex);
                    }
                }
        }

        private List<FileInfoEx> GetZipFiles()
        {
            return directory.GetFiles("*.zip").ToList();
        }
    }
}
