namespace ValnoRa.Base.WindowsApp.Navigation
{
    /// <summary>
    /// Position relative to the step currently shown.
    /// </summary>
    public enum ViewStepPosition
    {
        Previous,
        Current,
        Next
    }
}
