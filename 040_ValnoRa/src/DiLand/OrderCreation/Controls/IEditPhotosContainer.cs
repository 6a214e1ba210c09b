/*
 * Exposes five read-only flags for a photo-editing container, covering order mode, command
 * borders, adding photos, confirm commands and event-photo editing.
 */
namespace ValnoRa.DiLand.OrderCreation.Controls
{
	public interface IEditPhotosContainer
	{
		bool IsInOrderMode { get; }

		bool ShowCommandsBorder { get; }

		bool DisplayAddPhotos { get; }

		bool DisplayConfirmCommands { get; }

		bool EditEventPhotos { get; }
	}
}
