/*
 * Produces a computer code whose leading digit shows which inputs were used. A hardware key wins
 * over everything and ignores the machine id; otherwise the digits 1 to 4 mark the four
 * combinations of an empty or present serial number and an empty or present second serial number.
 */
using ValnoRa.Base;
using ValnoRa.Base.Licensing.ComputerCodeGenerators;

namespace ValnoRa.DiLand.SL.SilverlightApp.Licensing
{
    public class DiLandComputerCodeGenerator : ComputerCodeGenerator
    {
        private readonly string ixvonoSerialNumber;
        private readonly string hardwareKey;
        private readonly string productKey;
        private readonly string serialNumber;

        public DiLandComputerCodeGenerator(string productKey, string serialNumber, string ixvonoSerialNumber, string hardwareKey)
        {
            this.productKey = productKey;
            this.serialNumber = serialNumber;
            this.ixvonoSerialNumber = ixvonoSerialNumber;
            this.hardwareKey = hardwareKey;
        }

        /// <summary>
        /// Each code is the leading digit, the product key, then digit hashes whose length
        /// arguments vary by case; with a serial number its first 11 characters are kept as they
        /// are, for example "2" + key + serial prefix + hash of the machine id with length 10.
        /// </summary>
        public override string GenerateComputerCode(string machineId)
        {
            if (!string.IsNullOrEmpty(hardwareKey))
            {
                return "5" + productKey + StringUtils.HashInDigitsOnly(hardwareKey, 21);
            }
            if (string.IsNullOrEmpty(serialNumber) && string.IsNullOrEmpty(ixvonoSerialNumber))
            {
                return "1" + productKey + StringUtils.HashInDigitsOnly(machineId, 21);
            }
            if (string.IsNullOrEmpty(serialNumber) && !string.IsNullOrEmpty(ixvonoSerialNumber))
            {
                return "4" + productKey + StringUtils.HashInDigitsOnly(machineId, 13) + StringUtils.HashInDigitsOnly(ixvonoSerialNumber, 8);
            }
            if (!string.IsNullOrEmpty(serialNumber) && string.IsNullOrEmpty(ixvonoSerialNumber))
            {
                return "2" + productKey + StringUtils.Left(serialNumber, 11) + StringUtils.HashInDigitsOnly(machineId, 10);
            }
            if (!string.IsNullOrEmpty(serialNumber) && !string.IsNullOrEmpty(ixvonoSerialNumber))
            {
                return "3" + productKey + StringUtils.Left(serialNumber, 11) + StringUtils.HashInDigitsOnly(machineId, 6) + StringUtils.HashInDigitsOnly(ixvonoSerialNumber, 4);
            }
            return null;
        }
    }
}
