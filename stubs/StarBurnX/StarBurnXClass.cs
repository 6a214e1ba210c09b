// Stand-in for StarBurnX's StarBurnXClass (COM interop of a disc burner SDK, not to be had): no
// SPTD driver, and Refresh finds no drive, so Drives stays empty.
namespace RocketDivision.StarBurnX
{
    public class StarBurnXClass
    {
        public StarBurnXClass()
        {
            this.Drives = new DrivesClass();
        }

        public DrivesClass Drives { get; private set; }

        public bool CheckSPTDDriver(out byte rev, out byte msc)
        {
            rev = 0;
            msc = 0;
            return false;
        }

        public void InitializeEx(string licenseKey, STARBURN_TRANSPORT transport)
        {
        }

        public void Refresh()
        {
        }
    }
}
