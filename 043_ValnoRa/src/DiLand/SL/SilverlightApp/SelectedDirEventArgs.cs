/*
 * Carries the chosen directory, fixed at construction, plus settable SessionId and UserObject,
 * which SelectDirManager fills from the arguments given to Open.
 */
using System;

namespace ValnoRa.DiLand.SL.SilverlightApp
{
    #region class SelectedDirEventArgs

    public class SelectedDirEventArgs : EventArgs
    {
        public SelectedDirEventArgs(string s)
        {
            SelectedDirectory = s;
        }

        public string SelectedDirectory { get; private set; }

        public string SessionId { get; set; }

        public object UserObject { get; set; }
    }

    #endregion
}
