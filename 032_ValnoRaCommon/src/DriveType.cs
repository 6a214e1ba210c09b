namespace ValnoRa.Common
{
	public enum DriveType
	{
		Unknown,
		Removable,
		Fixed,
		Network,
		CompactDisc
	}
}
