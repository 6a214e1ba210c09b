using System;

namespace ExifLib
{
    /// <summary>
    /// Exception class for specific Exif library exceptions.
    /// </summary>
    public class ExifLibException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the ExifLibException class.
        /// </summary>
        public ExifLibException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ExifLibException class with a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        public ExifLibException(string message) : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ExifLibException class with a specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public ExifLibException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
