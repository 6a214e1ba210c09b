/*
 * Lifecycle contract for background workers: start, optional suspend and resume, requested or
 * forced stop, status.
 */
namespace ValnoRa.Base.Workers
{
    public interface IWorker
    {
        bool CanSuspendAndResume { get; }

        WorkerStatus Status { get; }

        void Resume();
        void Start();
        void RequestStop();
        void Stop();
        void Suspend();
    }
}
