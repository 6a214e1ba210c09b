/*
 * Delegate type for StarBurn error events carrying ErrorEventArgs.
 */
namespace ValnoRa.Extensions.StarBurn
{
	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);
}
