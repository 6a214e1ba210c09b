namespace ValnoRa.ZenmeNix.Flexy {
    /// <summary>
    /// What the editor lets the user do with a composition. Pages can be moved and images dragged
    /// unless a caller turns it off.
    /// </summary>
    public class FlexyCompositionBehaviour {

        public FlexyCompositionBehaviour() {
            CanMovePages = true;
            CanDragImages = true;
        }

        public bool CanDragImages { get; set; }

        public bool CanMovePages { get; set; }

        public bool CreativeLimited { get; set; }

        public bool SupportsLayoutCalculator { get; set; }
    }
}
