/*
 * The three states a worker reports: started, suspended or stopped.
 */
namespace ValnoRa.Base.Workers
{
    public enum WorkerStatus
    {
        Started,
        Suspended,
        Stopped
    }
}
