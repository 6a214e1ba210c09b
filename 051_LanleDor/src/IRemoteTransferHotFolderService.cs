namespace LanleDor
{
    /// <summary>
    /// Each e-mail call takes a JSON payload string and returns whether sending succeeded.
    /// </summary>
    public interface IRemoteTransferHotFolderService
    {
        /// <summary>
        /// Receipt and order confirmation e-mails differ only in the JSON content sent.
        /// </summary>
        bool SendReceiptEmail(string jsonString);
        bool SendOrderConfirmationEmail(string jsonString);

        /// <summary>
        /// Send Email containing a random checkPrinter generated picture
        /// </summary>
        /// <param name="format"></param>
        /// <param name="recipient"></param>
        /// <returns>true if Email succesfully sent else false</returns>
        bool SendEmailCheckPrinter(string format, string recipient);
    }
}
