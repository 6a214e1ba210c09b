namespace LanleDor
{
    /// <summary>
    /// Telemetry functionnalities for Kiosk standard models.
    /// </summary>
    public interface ITelemetryService
    {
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
        /// Call this method to remove Upload progress indicator
        /// </summary>
        /// <param name="orderId">order Id</param>
        void OrderUploadProgress(string orderId, int currentNumber, int totalNumber);
    }
}
