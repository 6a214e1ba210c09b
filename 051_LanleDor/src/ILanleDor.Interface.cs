using System;
using System.Threading.Tasks;

namespace LanleDor
{
    /// <summary>
    /// Interface for Payment model.
    /// </summary>
    public interface ILanleDor : IPaymentService, IConnectivityService, IPrinterService, IIOBoardService, IConfigurationService, IRemoteTransferHotFolderService
    {
        /// <summary>
        /// Get Information about Kiosk interface
        /// </summary>
        /// <returns>informations</returns>
        LanleDorInformations GetInformations();

        /// <summary>
        /// Defines if the payment service is available.
        /// </summary>
        /// <returns>True if available. False either.</returns>
        bool IsAvailable();

        /// <summary>
        /// Call this method when a telemetry transaction pauses
        /// </summary>
        void TelemetryPause();

        /// <summary>
        /// Call this method when a telemetry transaction resumes
        /// </summary>
        /// <param name="transactionXmlData">XML Transaction Data</param>
        void TelemetryResume(string transactionXmlData);

        /// <summary>
        /// Call this method when a telemetry doesn't resume
        /// </summary>
        /// <param name="transactionXmlData">XML Transaction Data</param>
        void TelemetryResumeAndProcessPersistentData(string transactionXmlData);

        /// <summary>
        /// Call this method to remove Upload progress indicator
        /// </summary>
        /// <param name="orderId">order Id</param>
        void OrderUploadProgress(string orderId, int currentNumber, int totalNumber);

        /// <summary>
        /// Call this method when you need to reload all services
        /// </summary>
        /// <param name="serviceName">service name</param>
        void ReloadAllServices(string serviceName = "");


        /// <summary>
        /// Function that allow us to restart 3 main printer service
        /// </summary>
        void RestartPrinterService();

        /// <summary>
        /// Event raised on LifeId session finished
        /// </summary>
        event EventHandler<LifeIdEventArgs> OnLifeIdFinishedEvent;
        /// <summary>
        /// Run Life Id external apllication
        /// Result are received using OnLifeIdFinishedEvent event
        /// </summary>
        void StartLifeId();
        
        /// Cancel running Life Id external apllication
        void StopLifeId();

        /// <summary>
        /// Execute a DravezaTool
        /// </summary>
        /// <param name="tool">Tool to run</param>
        /// <param name="waitExit">should we wait tool has exited before returning</param>
        void RunTool(EDravezaTool tool, bool waitExit = false);

        /// <summary>
        /// Returns the card balance asynchronously; CancelListenCardReader stops the wait.
        /// </summary>
        Task<int> GetCardBalance();
        void CancelListenCardReader();
        bool CheckPaymentConnection();
        /// <summary>
        /// Reprints the receipt whose date-time string matches the one given.
        /// </summary>
        bool ReprintTicketReceipt(string ticketDateTime);

        /// <summary>
        /// Looks up a photo path by withdrawal code; the doubled Get is part of the name.
        /// </summary>
        string GetGetPhotoPathWithCode(string withdrawalCode);

        bool DeleteWithdrawalOrder(string withdrawalCode);

        /// <summary>
        /// COM port and hub calls return status codes defined by the implementation.
        /// </summary>
        bool DisableCOMPorts();
        int WaitCOMConnection();
        int ResetHub();

        /// <summary>
        /// Version string reported by the implementation.
        /// </summary>
        string GetKIVersion();
    }
}
