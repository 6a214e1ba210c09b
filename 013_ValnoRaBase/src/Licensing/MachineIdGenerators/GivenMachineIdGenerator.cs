namespace ValnoRa.Base.Licensing.MachineIdGenerators
{
    /// <summary>
    /// Returns the machine id it was given.
    /// </summary>
    public class GivenMachineIdGenerator : MachineIdGenerator
    {
        private readonly string machineId;

        public GivenMachineIdGenerator(string machineId)
        {
            this.machineId = machineId;
        }

        protected override string GenerateMachineIdInternal()
        {
            return this.machineId;
        }
    }
}
