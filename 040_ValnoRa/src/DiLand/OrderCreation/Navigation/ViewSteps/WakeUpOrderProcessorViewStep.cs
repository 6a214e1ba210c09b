using ValnoRa.Base.IO;
using ValnoRa.DiLand.Library.Domain.OutputProfiles.Ixvono;
using ValnoRa.DiLand.WindowsApp;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
    /// <summary>
    /// Restricts the allowed IXVONO printer models by licence and edition, then enables and wakes the
    /// order processor.
    /// </summary>
    internal class WakeUpOrderProcessorViewStep : ExecuteRelayJobViewStep
    {
        protected override void OnExecute()
        {
            // Limitiamo i tipi di stampanti supportate se siamo in licenza limited
            if (DiLandApp.Core.IsRikordaLimited)
            {
                // Models are appended to the shared list, so running this step twice adds
                // duplicates.
                IxvonoPrinter.UseOnlyTheseDevices.AddRange(new IxvonoDeviceIDs[] {IxvonoDeviceIDs.DS80DUP_DEF});
            }
            else if (DiLandApp.Core.SystemSettings.IsQW)
            {
                IxvonoPrinter.UseOnlyTheseDevices.AddRange(new IxvonoDeviceIDs[] {IxvonoDeviceIDs.DS80DUP_DEF});
            }
            else if (DiLandApp.Core.SystemSettings.IsBramerenLab)
            {
                var supportedPrintersFile = new FileInfoEx(System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "SupportedPrinters.txt"));
                // A SupportedPrinters.txt file next to the executable removes the DS820-only
                // restriction for Brameren Lab.
                if (!supportedPrintersFile.Exists)
                {
                    IxvonoPrinter.UseOnlyTheseDevices.AddRange(new IxvonoDeviceIDs[] { IxvonoDeviceIDs.DS820 });
                }
            }

            // The restriction is set before the processor wakes, so it applies to the first orders
            // handled.
            DiLandApp.Core.OrderProcessor.CanWakeUp = true;
            DiLandApp.Core.OrderProcessor.WakeUp();
        }
    }
}
