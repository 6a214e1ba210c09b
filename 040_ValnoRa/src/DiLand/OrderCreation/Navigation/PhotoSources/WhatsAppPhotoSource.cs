/*
 * WhatsApp web source built on the shared WhatsApp step flow.
 */
namespace ValnoRa.DiLand.OrderCreation.Navigation.PhotoSources
{
	internal class WhatsAppPhotoSource : WhatsAppPhotoSourceBase
	{
		public WhatsAppPhotoSource()
			: base("WhatsApp", "https://web.whatsapp.com")
		{
		}
	}
}
