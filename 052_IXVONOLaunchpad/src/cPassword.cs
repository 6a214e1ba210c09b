using System.Windows.Controls;

namespace IXVONO.Launchpad
{
    /// <summary>
    /// Password entry of dPassword: a PasswordBox whose text is Input.
    /// </summary>
    public class cPassword : UserControl
    {
        private PasswordBox box = new PasswordBox() { MinWidth = 200 };

        public cPassword()
        {
            Content = box;
        }

        public string Input
        {
            get { return box.Password; }
            set { box.Password = value; }
        }
    }
}
