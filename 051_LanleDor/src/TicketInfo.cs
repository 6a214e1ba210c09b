/// <summary>
/// Global-namespace twin of LanleDor.TicketInfo, holding ticket and order numbers.
/// </summary>
public class TicketInfo
{
    public int TicketNumber { get; set; }
    public int OrderNumber { get; set; }

}
