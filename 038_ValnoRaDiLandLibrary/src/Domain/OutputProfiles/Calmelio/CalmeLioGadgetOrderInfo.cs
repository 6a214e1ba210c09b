namespace ValnoRa.DiLand.Library.Domain.OutputProfiles.Calmelio
{
    /// <summary>
    /// Carries the order values shared by both Calmelio XML files; the strings start empty so unset
    /// fields are written as empty elements, not skipped.
    /// </summary>
    internal class CalmeLioGadgetOrderInfo
    {
        public decimal Price;
        public decimal UnitPrice;
        public int Quantity;
        public decimal WorkingCost;
        public int WorkingCostValue;
        public int Pages;
        public string User = string.Empty;
        public string Number = string.Empty;
        public string Type = string.Empty;
        public string Paper = string.Empty;
        public string Format = string.Empty;
        public string Product = string.Empty;
        public string Color = string.Empty;
        public string Size = string.Empty;
        public string Graphics = string.Empty;
        public string Effect = string.Empty;
        public string Text = string.Empty;
    }
}
