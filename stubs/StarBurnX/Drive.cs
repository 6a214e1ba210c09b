// Stand-in for StarBurnX's Drive, DriveInfo and DiscInfo (COM interop of a disc burner SDK, not to
// be had): the members the callers use. The stand-in never finds a drive, so none is made.
namespace RocketDivision.StarBurnX
{
    public class Drive
    {
        internal Drive()
        {
            this.DiscInfo = new DiscInfo();
            this.DriveInfo = new DriveInfo();
        }

        public DiscInfo DiscInfo { get; private set; }

        public DriveInfo DriveInfo { get; private set; }

        public STARBURN_DRIVE_STATE State { get; internal set; }

        public void Eject()
        {
        }

        public void Erase(bool quick)
        {
            throw new System.InvalidOperationException("No disc burner");
        }

        public void Load()
        {
        }
    }

    public class DriveInfo
    {
        public string Letter { get; internal set; }

        public STARBURN_MEDIA_WRITE SupportedMediaWrite { get; internal set; }

        public void Refresh()
        {
        }
    }

    public class DiscInfo
    {
        public int AvailableSize { get; internal set; }

        public STARBURN_DISC_STATUS Status { get; internal set; }

        public void Refresh()
        {
        }
    }
}
