// Stand-in for StarBurnX's enumerations (COM interop of a disc burner SDK, not to be had): the
// values the callers name.
namespace RocketDivision.StarBurnX
{
    public enum STARBURN_DISC_STATUS
    {
        STARBURN_DISC_STATUS_EMPTY
    }

    public enum STARBURN_DRIVE_STATE
    {
        STARBURN_DRIVE_STATE_NOT_READY,
        STARBURN_DRIVE_STATE_READY
    }

    [System.Flags]
    public enum STARBURN_MEDIA_WRITE
    {
        STARBURN_MEDIA_CD_R = 1,
        STARBURN_MEDIA_CD_RW = 2,
        STARBURN_MEDIA_DVD_R = 4,
        STARBURN_MEDIA_DVD_RW = 8,
        STARBURN_MEDIA_DVD_PLUS_R = 16,
        STARBURN_MEDIA_DVD_PLUS_RW = 32
    }

    public enum STARBURN_NAME_COLLISION_SOLUTION
    {
        STARBURN_NAME_COLLISION_SOLUTION_RENAME
    }

    public enum STARBURN_TRANSPORT
    {
        STARBURN_TRANSPORT_DEFAULT,
        STARBURN_TRANSPORT_IOCTL
    }
}
