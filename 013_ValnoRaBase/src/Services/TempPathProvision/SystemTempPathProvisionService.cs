/*
 * A temp-path source that returns the operating system's temporary folder from Path.GetTempPath.
 */
using System.IO;

namespace ValnoRa.Base.Services.TempPathProvision
{
    public class SystemTempPathProvisionService :
        ITempPathProvisionService
    {
        public string GetTempPath()
        {
            return Path.GetTempPath();
        }
    }
}
