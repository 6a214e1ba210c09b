namespace ValnoRa.DiLand.OrderCreation.ProcessView
{
    using System.Collections.Generic;
    using System.Threading;
    using ValnoRa.Base;
    using ValnoRa.Base.Jobs;

    /// <summary>
    /// Lists the Stripe terminal readers of the account (name and id) into readers and then sets
    /// done. Stand-in: the Stripe service is not reached from here, so no reader is listed.
    /// </summary>
    public class GetStripeTerminalReadersJob : Job
    {
        private readonly ManualResetEvent done;

        private readonly List<NameValue<string, string>> readers;

        public GetStripeTerminalReadersJob(ManualResetEvent done, List<NameValue<string, string>> readers)
        {
            this.done = done;
            this.readers = readers;
        }

        protected override void OnExecute()
        {
            readers.Clear();
            done.Set();
        }
    }
}
