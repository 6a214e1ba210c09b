/*
 * A single-thread worker that stays idle until a WakeUp call triggers an OnInvoke pass.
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
        {
        }
    }
}
