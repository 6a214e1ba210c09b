// Stand-in for StarBurnX's data disc burner (COM interop of a disc burner SDK, not to be had): the
// stand-in finds no drive, so there is nothing to burn on; Burn and Verify say so.
using System;

namespace RocketDivision.StarBurnX
{
    public delegate STARBURN_NAME_COLLISION_SOLUTION NameCollisionHandler(string ExistingFilePath, string AddingFilePath, ref string AddingFileName);

    public class DataBurnerClass
    {
        public DataBurnerClass(Drive drive, string volumeName)
        {
        }

        public event Action OnBufferUnderrun;

        public event Action OnCloseSessionBegin;

        public event Action OnCloseSessionEnd;

        public event NameCollisionHandler OnNameCollision;

        public event Action<int, int> OnProgress;

        public event Action<int, int> OnVerify;

        public void AddFileOrDirectory(string fullPath, string name)
        {
        }

        public void Burn()
        {
            throw new InvalidOperationException("No disc burner");
        }

        public void Verify()
        {
            throw new InvalidOperationException("No disc burner");
        }
    }
}
