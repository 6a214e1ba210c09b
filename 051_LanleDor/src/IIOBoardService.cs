using System;

namespace LanleDor
{
    /// <summary>
    /// Door, input device and decurling control for the kiosk IO board.
    /// </summary>
    public interface IIOBoardService
    {
        /// <summary>
        /// Allow access to Media Cabinet
        /// </summary>
        void OpenIODoor(); // Kiosque Maintenance

        /// <summary>
        /// Close Media Cabinet
        /// </summary>
        void CloseIODoor(); // Kiosque Maintenance

        /// <summary>
        /// Raised after the door is closed, including by CloseIODoor.
        /// </summary>
        event EventHandler MediaDoorClosed;

        /// <summary>
        /// Raised after the door is opened, including by OpenIODoor.
        /// </summary>
        event EventHandler MediaDoorOpened;

        /// <summary>
        /// Enable IO Device (INPUT DEVICE) in order to work (Not related to Printer or USB Devices)
        /// </summary>
        /// <param name="device">Device Id</param>
        void EnableIODevice(int device); // Kiosque Maintenance

        /// <summary>
        /// Disable IO Device (INPUT DEVICE) (Not related to Printer or USB Devices)
        /// </summary>
        /// <param name="device">Device Id</param>
        void DisableIODevice(int device); // Kiosque Maintenance

        /// <summary>
        /// Disable All IO Device (INPUT DEVICE) (Not related to Printer or USB Devices)
        /// </summary>
        /// <returns>True if all has been disabled, false otherwise</returns>
        bool DisableAllIODevices(); 

        /// <summary>
        /// Start Decurling System
        /// </summary>
        void StartDecurlingSystem();

        /// <summary>
        /// Stop Decurling System
        /// </summary>
        void StopDecurlingSystem();


    }
}
