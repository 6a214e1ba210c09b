// Stand-in for Elvozo.PowerToys' MouseCameraController (turns a 3D camera with the mouse; the
// library is not served): it holds the camera and the element whose mouse events would drive it,
// and moves nothing, as the SceneCamera stand-in renders nothing.
using System.Windows;

namespace Elvozo.Controls
{
    public class MouseCameraController : FrameworkElement
    {
        public static readonly DependencyProperty TargetCameraProperty =
            DependencyProperty.Register("TargetCamera", typeof(object), typeof(MouseCameraController));

        public static readonly DependencyProperty EventsSourceElementProperty =
            DependencyProperty.Register("EventsSourceElement", typeof(FrameworkElement), typeof(MouseCameraController));

        public object TargetCamera
        {
            get { return GetValue(TargetCameraProperty); }
            set { SetValue(TargetCameraProperty, value); }
        }

        public FrameworkElement EventsSourceElement
        {
            get { return (FrameworkElement)GetValue(EventsSourceElementProperty); }
            set { SetValue(EventsSourceElementProperty, value); }
        }
    }
}
