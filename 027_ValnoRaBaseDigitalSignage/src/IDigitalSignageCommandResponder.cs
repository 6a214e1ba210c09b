namespace ValnoRa.Base.DigitalSignage
{
	/// <summary>
	/// An ancestor of a web page resource that answers the commands the page script sends.
	/// </summary>
	public interface IDigitalSignageCommandResponder
	{
		string ExecuteCommand(string command);
	}
}
