/*
 * Service contract that returns a Logger for a given name.
 */
namespace ValnoRa.Base.Logging.LoggingServices
{
    public interface ILoggingService
    {
        Logger GetLogger(string name);
    }
}
