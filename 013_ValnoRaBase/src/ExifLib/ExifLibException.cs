/*
 * Exception type for the ExifLib namespace, with the three standard constructors that pass message
 * and inner exception on to Exception.
 */
using System;

namespace ExifLib
{
    public class ExifLibException : Exception
    {
        public ExifLibException()
        {
        }

        public ExifLibException(string message)
            : base(message)
        {
        }

        public ExifLibException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

    }
}
