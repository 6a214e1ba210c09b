namespace ValnoRa.ZenmeNix.Flexy
{
    /// <summary>
    /// Specifies which decoration type to use when instantiating a TextDecoration.
    /// </summary>
    public enum TextDecorationType
    {
        /// <summary>
        /// There is no decoration.
        /// </summary>
        None = 0,
        /// <summary>
        /// A horizontal line drawn at the baseline of text.
        /// </summary>
        Baseline = 1,
        /// <summary>
        /// A horizontal line drawn above a line of text.
        /// </summary>
        OverLine = 2,
        /// <summary>
        /// A horizontal line drawn through text.
        /// </summary>
        Strikethrough = 3,
        /// <summary>
        /// A horizontal line drawn under a line of text.
        /// </summary>
        Underline = 4,
    }
}
