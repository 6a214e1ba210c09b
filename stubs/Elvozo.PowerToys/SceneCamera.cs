// Stand-in for Elvozo.PowerToys' SceneCamera (a 3D camera control; the library is not served):
// it keeps the camera settings the callers give it; Refresh renders nothing, the target viewport
// keeps the camera its own scene defines.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Elvozo.Cameras
{
    public class SceneCamera : FrameworkElement
    {
        public double Attitude { get; set; }

        public double Bank { get; set; }

        public double Distance { get; set; }

        public double Heading { get; set; }

        public bool IsAutoViewport3DFindingEnabled { get; set; }

        public bool IsDistancePercent { get; set; }

        public Vector3D Offset { get; set; }

        public Viewport3D TargetViewport3D { get; set; }

        public void Refresh()
        {
        }
    }
}
