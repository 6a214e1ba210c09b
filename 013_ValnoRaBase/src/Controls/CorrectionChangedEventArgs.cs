/*
 * Carries the signed amount a correction changed by, for CorrectionChanged handlers.
 */
using System;

namespace ValnoRa.Base.Controls
{
  public class CorrectionChangedEventArgs : EventArgs
  {
    public CorrectionChangedEventArgs(int difference)
    {
      Difference = difference;
    }
    
    public int Difference { get; private set; }
  }

}
