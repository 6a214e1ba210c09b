/*
 * Talks to the IO board service through a duplex WCF client and exposes board commands: USB device
 * power, photo counter pulses, the media door shutter and the decurling motor. The client is
 * created with this object as its callback instance, so the service reports switch changes back
 * through OnIoBoardSwitchChanged, which turns them into MediaDoorOpened or MediaDoorClosed using
 * the flag set by the last OpenMediaDoor or CloseMediaDoor call. Initialize must run first,
 * because every command goes through the Service property it creates. Reentrant callbacks without
 * the synchronization context let the service call back on a pool thread while a request to it is
 * still in progress.
 */
namespace SelbeDor.Model
{
    using System;
    using System.ServiceModel;
    using System.Threading;
    using IOBoard;
    using ServiceIOBoard.Contracts;

    //----------------------------------------------------------------------------
    // Model which manage the io board with io board services
    //----------------------------------------------------------------------------
    [CallbackBehavior(ConcurrencyMode=ConcurrencyMode.Reentrant, UseSynchronizationContext=false)]
    public class ModelIOBoardManager : IModelBase, IModelIOBoardManager, IServiceIOBoardContractCallback
    {
        //----------------------------------------------------------------------------
        // Events
        //----------------------------------------------------------------------------
        public event OnMediaDoorActionHandler MediaDoorOpened;
        /// <summary>
        /// Raised from OnIoBoardSwitchChanged on the callback thread, not on the UI thread.
        /// </summary>
        public event OnMediaDoorActionHandler MediaDoorClosed;

        //----------------------------------------------------------------------------
        // Service client
        //----------------------------------------------------------------------------
        private ServiceIOBoardContractClient Service 
        { 
            // Created by InitializeConnection; null until then, so every command that uses it
            // requires Initialize to have run.
            get ; 
            set ; 
        }

        //----------------------------------------------------------------------------
        // Constructor
        //----------------------------------------------------------------------------
        public ModelIOBoardManager()
            : base()
        { }

        // Indicate if board is available
        private bool m_boardAvailable;
        /// <summary>
        /// Records whether the last shutter command was an open, so a later successful switch
        /// report can be read as "door opened".
        /// </summary>
        private bool m_mediaDoorOpening;

        //----------------------------------------------------------------------------
        // Initialization of client service connection
        //----------------------------------------------------------------------------
        public bool InitializeConnection()
        {
            try
            {
                // Passing this object in the InstanceContext is what routes the service's
                // callbacks to OnIoBoardSwitchChanged.
                Service = new ServiceIOBoardContractClient(new InstanceContext(this));
                return true;
            }
            catch
            {
                return false;
            }
        }

        //----------------------------------------------------------------------------
        // Initialization of model
        //----------------------------------------------------------------------------
        public bool Initialize()
        {
            try
            {
                // Reset first, so a failed connection or a thrown exception leaves the board
                // marked as unavailable.
                m_boardAvailable = false;
                if (InitializeConnection())
                {
                    // The board counts as available only if the remote Initialize reports success.
                    m_boardAvailable = Service.Initialize();
                }

                return m_boardAvailable;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return false;
            }
        }

        //----------------------------------------------------------------------------
        // Ping the io board service
        //----------------------------------------------------------------------------
        public bool Ping()
        {
            return true;
        }

        public bool IsAvailable()
        {
            // A channel that is not Opened is only logged as a warning; the result still comes
            // from the flag set by Initialize.
            if (Service.State != CommunicationState.Opened)
            {
                ModelLogger.Instance.Write("ModelIOBoardManager", "ServiceIO state = " + Service.State, ProxyServiceLogger.ELogCriticity.Warning);
            }

            return m_boardAvailable;
        }

        //----------------------------------------------------------------------------
        // Enable or disable an USB device
        //----------------------------------------------------------------------------
        public void EnableUSBDevice(int device, bool enable)
        {
            try
            {
                // The one-second pause after the call is skipped if the call throws, and any
                // exception is swallowed, so the caller cannot tell whether the order reached the
                // board.
                Service.EnableUSBDevice(device, enable);

                // Attendre que l'ordre soit effectué par le board
                Thread.Sleep(1000);
            }
            catch
            { }
        }

        //----------------------------------------------------------------------------
        // Pulse the photo counter
        //----------------------------------------------------------------------------
        public void PulsePhotoCounter(int number)
        {
            try
            {
                // Same pattern as EnableUSBDevice: send, then block the caller for one second on
                // success; failures are swallowed.
                Service.PulsePhotoCounter(number);

                // Attendre que l'ordre soit effectué par le board
                Thread.Sleep(1000);
            }
            catch
            { }
        }

        public void OpenMediaDoor()
        {
            // The flag is set before the shutter command so that a switch callback arriving during
            // the call already sees the open request.
            m_mediaDoorOpening = true;
            Service.OpenShutter(true);
        }

        public void CloseMediaDoor()
        {
            // Clearing the flag first means a later successful switch report is not taken as an
            // opening.
            m_mediaDoorOpening = false;
            Service.OpenShutter(false);
        }

        public void OnIoBoardSwitchChanged(int switchId, bool bSuccess)
        {
            // Only switch 1 is handled; reports for any other switch are ignored.
            if (switchId == 1)
            {
                // Example: after OpenMediaDoor, switch 1 with bSuccess true raises
                // MediaDoorOpened; any switch 1 report with bSuccess false raises MediaDoorClosed
                // whatever the flag; bSuccess true after CloseMediaDoor raises nothing.
                if (m_mediaDoorOpening && bSuccess)
                {
                    if (MediaDoorOpened != null) MediaDoorOpened();
                }
                else if (!bSuccess)
                {
                    if (MediaDoorClosed != null) MediaDoorClosed();
                }
            }
        }

        //----------------------------------------------------------------------------
        // Try to start the decurling system
        //----------------------------------------------------------------------------
        public void StartDecurlingSystem()
        {
            try
            {
                // Turns on power motor PWR1; exceptions are swallowed, so the caller gets no
                // failure signal.
                Service.SwitchPowerMotor(IOBoardWrapperEPowerMotor.PWR1, true);
            }
            catch
            { }
        }

        //----------------------------------------------------------------------------
        // Try to stop the decurling system
        //----------------------------------------------------------------------------
        public void StopDecurlingSystem()
        {
            try
            {
                // Waits two seconds before cutting PWR1 and one second after, so this call blocks
                // the caller for about three seconds when it succeeds.
                Thread.Sleep(2000);
                Service.SwitchPowerMotor(IOBoardWrapperEPowerMotor.PWR1, false);
                Thread.Sleep(1000);
            }
            catch
            { }
        }

        public void Close()
        {
        }
    }
}
