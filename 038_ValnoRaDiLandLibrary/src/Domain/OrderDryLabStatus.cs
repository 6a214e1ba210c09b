namespace ValnoRa.DiLand.Library.Domain
{
    /// <summary>
    /// The printing state of a whole order, from its lines' states.
    /// </summary>
    public enum OrderDryLabStatus
    {
        Processing,
        Completed,
        NotFound
    }
}
