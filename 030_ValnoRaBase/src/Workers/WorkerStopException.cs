/*
 * A distinct Exception subtype that catch blocks can single out, with the three standard
 * constructors passing straight to Exception.
 */
using System;

namespace ValnoRa.Base.Workers
{
    public class WorkerStopException : Exception
    {
        public WorkerStopException()
            : base() { }

        public WorkerStopException(string message)
            : base(message) { }

        public WorkerStopException(string message, Exception inner)
            : base(message, inner) { }
    }
}
