/*
 * Represents one check result as a three-level state (Passed, Warning, Failed) plus a localized
 * label. Every constructor reduces its input to that state and localizes the label through
 * LocManager, and the icon and pass flag are derived from the state on each read.
 */
using System.Windows.Media;
using ValnoRa.Base;
using static ValnoRa.Base.Lang;

namespace ValnoRa.DiLand.OrderCreation.Helpers {
  public class BioResultViewModel {
    public BioResultViewModel(BioResultViewModelPassedResult passed, string name) {
      PassedResult = passed;
      PropertyName = LocManager.GetString(name);
    }

    /// <summary>
    /// Occurred maps to Warning and ErrorOccurred maps to Failed; every other BioResultError value
    /// falls through to Passed.
    /// </summary>
    public BioResultViewModel(BioResultError error, string name) {
      if (error == BioResultError.Occurred) {
        PassedResult = BioResultViewModelPassedResult.Warning;
      } else if (error == BioResultError.ErrorOccurred) {
        PassedResult = BioResultViewModelPassedResult.Failed;
      } else {
        PassedResult = BioResultViewModelPassedResult.Passed;
      }
      PropertyName = LocManager.GetString(name);
    }

    /// <summary>
    /// A bool input can only yield Passed or Failed, never Warning.
    /// </summary>
    public BioResultViewModel(bool passed, string name) {
      PassedResult = passed ? BioResultViewModelPassedResult.Passed : BioResultViewModelPassedResult.Failed;
      PropertyName = LocManager.GetString(name);
    }

    /// <summary>
    /// Passed shows the checkmark and Warning shows the warning icon; any other state, Failed
    /// included, falls to the delete icon.
    /// </summary>
    public ImageSource Image {
      get { return PassedResult == BioResultViewModelPassedResult.Passed ? GetImageHelper.GetImage("Checkmark.png", false) : (PassedResult == BioResultViewModelPassedResult.Warning ? GetImageHelper.GetImage("Warning.png", false) : GetImageHelper.GetImage("Delete.png", false)); }
    }

    /// <summary>
    /// Warning counts as passing, so only a Failed state makes this false.
    /// </summary>
    public bool Passed {
      get { return PassedResult == BioResultViewModelPassedResult.Passed || PassedResult == BioResultViewModelPassedResult.Warning; }
    }

    public BioResultViewModelPassedResult PassedResult { get; private set; }

    public string PropertyName { get; private set; }
  }
}
