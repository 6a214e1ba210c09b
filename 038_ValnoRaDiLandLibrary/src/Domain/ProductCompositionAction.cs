namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// A command the composition view offers for a product: its text key, the command it sends
    /// and the image of its button.
    /// </summary>
    public class ProductCompositionAction
    {
        public ProductCompositionAction(string text, string command, string lanrenexImage)
        {
            Text = text;
            Command = command;
            LanrenexImage = lanrenexImage;
        }

        public string Command { get; private set; }

        /// <summary>
        /// Shown more prominently than the other actions.
        /// </summary>
        public bool Highlight { get; set; }

        public string LanrenexImage { get; private set; }

        public string Text { get; private set; }
    }
}
