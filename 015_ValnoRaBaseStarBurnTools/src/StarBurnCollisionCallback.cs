using StarBurn;
using ValnoRa.Base.IO;

namespace ValnoRa.Base.StarBurnTools
{
    /// <summary>
    /// A <see cref="IStarBurnCollisionCallBack"/> implementation
    /// that renames source file by appending a letter ('x') to its name.
    /// </summary>
    internal class StarBurnCollisionCallback : IStarBurnCollisionCallBack
    {
        #region IStarBurnCollisionCallBack Members

        /// <summary>
        /// Only pbstrFileName is changed; both absolute paths are ignored. Each later clash adds
        /// another "x", so a name can keep growing until it stops clashing.
        /// </summary>
        public SBX_NAME_COLLISION_SOLUTION OnCollision(string bstrOldAbsFileName, string bstrNewAbsFileName, ref string pbstrFileName)
        {
            try
            {
                pbstrFileName = PathUtils.AppendSuffixToFileName(pbstrFileName, "x");
                return SBX_NAME_COLLISION_SOLUTION.sbxNCS_CONTINUE;
            }
            catch
            {
                // Any failure from renaming aborts the whole burn.
                return SBX_NAME_COLLISION_SOLUTION.sbxNCS_ABANDON;
            }
        }
        #endregion
    }
}
