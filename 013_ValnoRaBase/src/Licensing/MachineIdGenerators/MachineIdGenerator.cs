/*
 * Computes the machine id once per instance through the subclass hook and returns that cached
 * string on later calls.
 */
namespace ValnoRa.Base.Licensing.MachineIdGenerators
{
    public abstract class MachineIdGenerator
    {
        private string cachedMachineId;

        protected MachineIdGenerator()
        {
        }

        protected abstract string GenerateMachineIdInternal();
        public string GenerateMachineId()
        {
            // A null result is not cached, so the hook runs again on the next call.
            if (this.cachedMachineId == null)
            {
                this.cachedMachineId = this.GenerateMachineIdInternal();
            }
            return this.cachedMachineId;
        }
    }
}
