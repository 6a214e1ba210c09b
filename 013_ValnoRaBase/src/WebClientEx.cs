namespace ValnoRa.Base
{
    using ValnoRa.Base.Utils;

    /// <summary>
    /// A WebClient whose requests give up after the given number of milliseconds.
    /// </summary>
    public class WebClientEx : WebClientWithTimeout
    {
        public WebClientEx(int timeout)
            : base(timeout)
        {
        }
    }
}
