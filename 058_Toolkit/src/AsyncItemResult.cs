namespace Toolkit
{
    /// <summary>
    /// Result of an asynchronous work on one item, linked to its ID by an ItemSequencer.
    /// </summary>
    public class AsyncItemResult
    {
    }
}
