namespace ValnoRa.Base.DigitalSignage
{
	public enum DigitalSignageSequenceRepetitionMode
	{
		EachSequence,
		EachImage,
		Forever
	}
}
