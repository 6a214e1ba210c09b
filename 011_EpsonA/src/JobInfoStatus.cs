namespace Epson_A
{
    /// <summary>
    /// Open between BeginJob and EndJob; Closed once EndJob was sent, while pages may still be
    /// printing; Canceled after CancelJob.
    /// </summary>
    enum JobInfoStatus
    {
        Open,
        Closed,
        Canceled
    }
}
