namespace ValnoRa.DiLand.OrderCreation.Misc.DomainObjectControllers
{
    /// <summary>
    /// The group a creatable type is listed under, as its group position: after the types given
    /// positions 0 and 1 themselves, mini-labs first and older types last.
    /// </summary>
    public enum DomainObjectCreableTypeCategory
    {
        MiniLab = 2,
        Custom = 3,
        WIP = 4,
        Old = 5,
    }
}
