using ValnoRa.Base.Utils;

namespace ValnoRa.DiLand.OrderCreation.MediaLoading
{
    /// <summary>
    /// A web client whose requests give up after the given milliseconds.
    /// </summary>
    public class WebDownload : WebClientWithTimeout
    {
        public WebDownload(int timeout)
            : base(timeout)
        {
        }
    }
}
