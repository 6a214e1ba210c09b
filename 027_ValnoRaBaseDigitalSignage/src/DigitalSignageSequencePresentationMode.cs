namespace ValnoRa.Base.DigitalSignage
{
	public enum DigitalSignageSequencePresentationMode
	{
		Sequential,
		Random
	}
}
