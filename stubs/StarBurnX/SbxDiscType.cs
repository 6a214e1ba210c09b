// Stand-in for the disc types of StarBurnX's older interop (namespace StarBurn; a disc burner SDK,
// not to be had): the values the callers name.
namespace StarBurn
{
    public enum SBX_DISC_TYPE
    {
        SBX_DT_CD_ROM,
        SBX_DT_CD_R,
        SBX_DT_CD_RW,
        SBX_DT_DVD_PLUS_R,
        SBX_DT_DVD_PLUS_RW,
        SBX_DT_DVD_MINUS_RW,
        SBX_DT_DVD_RAM,
        SBX_DT_RECORDABLE
    }
}
