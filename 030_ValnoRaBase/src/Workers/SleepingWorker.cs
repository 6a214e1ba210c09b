/*
 * A ThreadWorker built with base(1, false) whose WakeUp simply calls Invoke.
 */
namespace ValnoRa.Base.Workers
{
    public abstract class SleepingWorker : ThreadWorker
    {
        public void WakeUp()
        {
            Invoke();
        }

        protected SleepingWorker()
            : base(1, false)
        { }
    }
}
