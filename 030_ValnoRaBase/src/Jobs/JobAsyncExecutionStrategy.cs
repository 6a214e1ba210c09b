/*
 * How a job runs asynchronously: on a new thread or on the thread pool.
 */
namespace ValnoRa.Base.Jobs
{
    public enum JobAsyncExecutionStrategy
    {
        NewThread,
        ThreadPool
    }
}
