namespace ValnoRa.Base.Licensing.ComputerCodeGenerators
{
    /// <summary>
    /// The computer code is a 24-digit hash of the machine id, so it always has the same length.
    /// </summary>
    public class DefaultComputerCodeGenerator : ComputerCodeGenerator
    {
        public override string GenerateComputerCode(string machineId)
        {
            return StringUtils.HashInDigitsOnly(machineId, 24);
        }
    }
}
