/*
 * Event data that carries one exception, set once by the constructor and read-only outside the
 * class; a null exception is stored as given.
 */
using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using ValnoRa.Base.Logging;
using System.Windows;

namespace ValnoRa.Base
{
    public class ExceptionEventArgs : EventArgs
    {
        public ExceptionEventArgs(Exception exception)
        {
            this.Exception = exception;
        }

        public Exception Exception { get; private set; }
    }

}
