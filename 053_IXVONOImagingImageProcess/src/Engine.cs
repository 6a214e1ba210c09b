/*
 * Holds one activation flag that derived engines set through Activate and check through IsActivate
 * before working.
 */
namespace IXVONO.Imaging.ImageProcess
{
    /** 
    * @brief エンジンクラス
    */
    public class Engine
    {
        private bool activate_;
        internal void Activate(bool activate)
        {
            this.activate_ = activate;
        }
        internal bool IsActivate()
        {
            return (this.activate_);
        }
    }
}
