/*
 * Distinguishes an administrator from an ordinary operator.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation
{
	public enum OperatorKind
	{
		Administrator,
		Operator
	}
}
