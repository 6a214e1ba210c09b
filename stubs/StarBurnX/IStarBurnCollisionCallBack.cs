// Stand-in for the name-collision callback of StarBurnX's older interop (namespace StarBurn; a disc
// burner SDK, not to be had): the members the callers use.
namespace StarBurn
{
    public interface IStarBurnCollisionCallBack
    {
        SBX_NAME_COLLISION_SOLUTION OnCollision(string bstrOldAbsFileName, string bstrNewAbsFileName, ref string pbstrFileName);
    }

    public enum SBX_NAME_COLLISION_SOLUTION
    {
        sbxNCS_CONTINUE,
        sbxNCS_ABANDON
    }
}
