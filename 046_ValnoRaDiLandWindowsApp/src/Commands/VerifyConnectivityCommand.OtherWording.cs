/*
 * Finds the output profiles enabled for order transfer, runs a VerifyConnectivityJob on them in
 * the job window, and shows either the collected errors as a warning or OK! as information.
 */
using System;
using System.Linq;
using System.Windows;
using DevExpress.Xpo;
using ValnoRa.Base;
using ValnoRa.Base.Commanding;
using ValnoRa.Base.Lang;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.Library.Domain;
using ValnoRa.DiLand.Library.Jobs;
using ValnoRa.DiLand.WindowsApp.Windows;

namespace ValnoRa.DiLand.WindowsApp.Commands
{
  public class VerifyConnectivityCommand : Command
  {
    protected override void OnExecute(DependencyObject source)
    {
      // The session stays open until the messages are shown and is disposed when the command ends.
      using (var session = new Session())
      {
        var outputProfilesEnabledForOrderTransferring = DomainHelper.GetOutputProfilesEnabledForOrderTransferring(session);

        var job = new VerifyConnectivityJob(outputProfilesEnabledForOrderTransferring.ToArray());
        var result = ExecuteJobWindow.ExecuteJob<VerifyConnectivityJobResult>(source, job);
        // A null result ends the command without showing any message.
        if (result == null)
          return;

        if (result.Errors.Count > 0)
        {
          // Errors are joined with a blank line between them, so each one appears as its own
          // paragraph in the warning.
          var errorMessage = StringUtils.Concat(result.Errors, Environment.NewLine + Environment.NewLine);
          DialogUtils.ShowWarning(source, errorMessage);
        }
        else
          DialogUtils.ShowInformation(source, "OK!");
      }
    }
  }
}
