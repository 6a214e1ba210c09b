using ValnoRa.Base.IO;
using ValnoRa.Base.Jobs;

namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.ServicePhoto
{
    /// <summary>
    /// Hands the photos copied from the customer's device to the lab: the order's device backup
    /// folder is copied into a folder named after the order number and the end user.
    /// </summary>
    public class ServicePhotoDeviceBackupOnDiscJob : Job
    {
        private readonly DirectoryInfoEx sourceDirectory;
        private readonly DirectoryInfoEx destinationDirectory;

        public ServicePhotoDeviceBackupOnDiscJob(Order order, string destinationFullDirectoryName)
        {
            sourceDirectory = order.DeviceBackupDirectory;
            destinationDirectory = new DirectoryInfoEx(destinationFullDirectoryName, false).GetChildDirectory(string.Format("{0}-{1}", order.Number, order.PurgedEndUserName), false);
        }

        protected override void OnExecute()
        {
            sourceDirectory.CopyTo(destinationDirectory.FullName);
        }
    }
}
