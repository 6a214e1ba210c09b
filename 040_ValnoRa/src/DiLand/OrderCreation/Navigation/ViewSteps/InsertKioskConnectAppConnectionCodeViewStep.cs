/*
 * Asks for a KioskConnect app connection code. The step is displayed only while no code is
 * present.
 */
using ValnoRa.Base;
using ValnoRa.Base.Utils;
using ValnoRa.DiLand.OrderCreation.MediaLoading;
using ValnoRa.DiLand.WindowsApp;
using System.Threading;
using System.Windows;

namespace ValnoRa.DiLand.OrderCreation.Navigation.ViewSteps
{
  internal class InsertKioskConnectAppConnectionCodeViewStep : InputValueViewStep
  {
    public InsertKioskConnectAppConnectionCodeViewStep()
    {
      Title = "S_Views_InsertKioskConnectAppConnectionCode_Title";
    }

    protected override bool Display()
    {
      return !ViewNavigator.ViewState.IsKioskConnectAppConnectionCodePresent;
    }

    protected override string GetHeader()
    {
      return "S_Views_InsertKioskConnectAppConnectionCode_Header";
    }

    /// <summary>
    /// A non-empty code is tested against a server on port 52000 up to four times with the wait
    /// display shown. The first passing test sets the media group and accepts the value.
    /// </summary>
    protected override bool OnInputValue(DependencyObject owner, string value)
    {
      OrderViewState v = ViewNavigator.ViewState;
      if (StringUtils.HasContent(value))
      {
        WindowsUtils.FindAncestor<IOrderView>(View).DisplayWait();
        for (int index = 0; index < 4; ++index)
        {
          KioskConnectAppServer connectAppServer = new KioskConnectAppServer(value, 52000);
          if (connectAppServer.Test())
          {
            v.MediaGroup = new KioskConnectAppMediaGroup(v.Order, connectAppServer);
            return true;
          }
          // Waits 500 ms between tries, so four failures cost about two seconds of sleep plus the
          // test calls.
          Thread.Sleep(500);
        }
        // After all tries fail the wait display is hidden. An empty value skips straight to the
        // invalid-code message and returns false.
        WindowsUtils.FindAncestor<IOrderView>(View).HideWait();
      }
      ViewUtils.DisplayMessage(owner, "S_Views_InsertKioskConnectAppConnectionCode_ConnectionCodeIsNotValid");
      return false;
    }
  }
}
