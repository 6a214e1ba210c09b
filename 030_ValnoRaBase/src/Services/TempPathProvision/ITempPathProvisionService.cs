/*
 * Service contract that supplies a temporary path as a string.
 */
namespace ValnoRa.Base.Services.TempPathProvision
{
    public interface ITempPathProvisionService
    {
        string GetTempPath();
    }
}
