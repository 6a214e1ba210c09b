/*
 * Owns one IMEngine and ties it to a license: Initialize checks the license file and turns the
 * engine's activation on or off to match the result, so image processing works only after a
 * successful Initialize.
 */
namespace IXVONO.Imaging.ImageProcess
{
    public sealed class MakeupEngine : LibraryEngineBase
    {
        private IMEngine imageMakeupEngine_;
        public IMEngine IMEngine {
            get {
                return imageMakeupEngine_;
            }
            private set {
                imageMakeupEngine_ = value;
            }
        }

        public MakeupEngine()
        {
            imageMakeupEngine_ = new IMEngine();
        }

        /// <summary>
        /// Each call checks the license again, so a later call that fails deactivates an engine an
        /// earlier call activated.
        /// </summary>
        public LibraryEngineBase.E_Initialize Initialize(string licenceFile)
        {
            if(this.IMEngine == null)
            {
                return LibraryEngineBase.E_Initialize.E_ERROR;
            }
            LibraryEngineBase.E_Initialize result = InitializeLibrary(licenceFile);
            if (result == E_Initialize.E_OK)
            {
                this.IMEngine.Activate(true);
                result = E_Initialize.E_OK;
            }
            
            if (result != E_Initialize.E_OK)
            {
                this.IMEngine.Activate(false);
            }

            return result;
        }
    }
}
