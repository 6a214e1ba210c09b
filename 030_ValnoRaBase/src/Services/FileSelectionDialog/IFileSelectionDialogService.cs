/*
 * Service contract for choosing files: one or many paths to open, filtered and starting in a
 * directory, or one path to save.
 */
using System.Collections.Generic;

namespace ValnoRa.Base.Services.FileSelectionDialog
{
    public interface IFileSelectionDialogService
    {
        ICollection<string> SelectFilesToOpen(string filter, bool multiselect, string initialDirectory);
        string SelectFileToSave(string defaultFileName, string filter, string defaultExt, string initialDirectory);
    }
}
