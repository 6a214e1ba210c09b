/*
 * Delegate type for StarBurn progress events carrying OperationProgressEventArgs.
 */
namespace ValnoRa.Extensions.StarBurn
{
	public delegate void OperationProgressEventHandler(object sender, OperationProgressEventArgs e);
}
