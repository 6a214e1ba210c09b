/*
 * Telegram web source that reuses the shared WhatsApp step flow with Telegram's web address.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
	internal class TelegramPhotoSource : WhatsAppPhotoSourceBase
    {
        public TelegramPhotoSource()
            : base("Telegram", "https://web.telegram.org")
		{
		}
	}
}
