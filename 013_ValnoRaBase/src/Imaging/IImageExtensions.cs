using System.Collections.Generic;
using System.Linq;

using ValnoRa.Base.Imaging.ImageEffectServices;

namespace ValnoRa.Base.Imaging
{
    public static class IImageExtensions
    {
        /// <summary>
        /// An empty or null command list never asks the service manager for the effect service.
        /// </summary>
        public static void ApplyCommands(this IImage image, params ImageCommand[] commands)
        {
            if (commands != null && commands.Length > 0)
            {
                var imageEffectService = ServiceManager.GetService<IImageEffectService>();
                imageEffectService.ApplyCommands(image, commands);
            }
        }

        public static void ApplyCommands(this IImage image, IEnumerable<ImageCommand> commands)
        {
            // Count() walks the whole sequence before the commands are applied.
            if (commands != null && commands.Count() > 0)
            {
                var imageEffectService = ServiceManager.GetService<IImageEffectService>();
                imageEffectService.ApplyCommands(image, commands);
            }
        }
    }
}
