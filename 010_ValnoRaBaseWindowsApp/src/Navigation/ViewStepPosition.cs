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
        // shown when a task ends. Current: the step that started the task again (a view the task
        // edited for). Next: the step after it (the task did that step's job: a photo source, the
        // chosen activation way, an archive, a sub-flow ending in its own copy of the step).
        This = Current, Front = Current, LastView = Current, After = Current, BeforeCurrent = Current, BeforeFirst = Current,
        PreviousViewTask = Previous,
        Normal = Next, RelativeStep = Next, AtEnd = Next, AfterCurrent = Next, Backward = Next, UpOne = Next, First = Next
    }
}
