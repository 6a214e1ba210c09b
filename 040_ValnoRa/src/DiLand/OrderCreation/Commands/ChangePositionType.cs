/*
 * Defines six integer codes, 0 through 5, for moving a position left, right, up or down, or
 * changing its size.
 */
namespace ValnoRa.DiLand.OrderCreation.Commands
{
	public static class ChangePositionType
	{
		public const int MoveToLeft = 0;
		public const int MoveToRight = 1;
		public const int MoveToUp = 2;
		public const int MoveToDown = 3;
		public const int IncrementSize = 4;
		public const int DecrementSize = 5;
	}
}
