namespace Toolkit
{
    /// <summary>
    /// Thread helpers held by the models; no caller uses any member yet.
    /// </summary>
    public class ThreadHelpers
    {
    }
}
