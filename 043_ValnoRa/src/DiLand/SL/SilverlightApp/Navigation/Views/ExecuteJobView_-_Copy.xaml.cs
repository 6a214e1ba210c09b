/*
 * Defines three job-cancel choices; NotSupported comes first, so it is the enum's default zero
 * value.
 */
namespace ValnoRa.DiLand.SL.SilverlightApp.Navigation.Views
{
    public enum ExecuteJobViewCancelJobStrategy
    {
        NotSupported,
        Continue,
        CancelOperation,
    }
}
