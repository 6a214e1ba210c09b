namespace ValnoRa.Base.WindowsApp.Navigation
{
    /// <summary>
    /// Position relative to the step currently shown.
    /// </summary>
    public enum ViewStepPosition
    {
        Previous,
        Current,
        Next,
        // Names the order-creation tasks give these positions, for the step of the earlier task
        // shown when a task ends.
        Normal = Current, This = Current, Front = Current, RelativeStep = Current, LastView = Current,
        Backward = Previous, UpOne = Previous, BeforeCurrent = Previous, BeforeFirst = Previous, First = Previous, PreviousViewTask = Previous,
        AfterCurrent = Next, After = Next, AtEnd = Next
    }
}
