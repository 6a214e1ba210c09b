namespace ValnoRa.Base.Licensing.ComputerCodeGenerators
{
    public abstract class ComputerCodeGenerator
    {
        public abstract string GenerateComputerCode(string machineId);
    }
}
