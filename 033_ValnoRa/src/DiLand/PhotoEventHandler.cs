/*
 * Delegate type for handlers receiving a sender and PhotoEventArgs.
 */
namespace ValnoRa.DiLand
{
	public delegate void PhotoEventHandler(object sender, PhotoEventArgs e);
}
