/*
 * Contract for storing and reading directory strings keyed by an id.
 */
namespace ValnoRa.Base.Services.UsedDirectory
{
    public interface IUsedDirectoryService
    {
        string GetUsedDirectory(string usedDirectoryId);
        void SetUsedDirectory(string usedDirectoryId, string value);
    }
}
