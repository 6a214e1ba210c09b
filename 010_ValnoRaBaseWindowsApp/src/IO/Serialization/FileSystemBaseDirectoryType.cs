/*
 * Enumerates eight base directory kinds as plain labels, with no paths or lookup logic.
 */
namespace ValnoRa.Base.WindowsApp.IO.Serialization
{
    public enum FileSystemBaseDirectoryType
    {
        Program,
        ProgramData,
        AllUsersData,
        RoamingUserData,
        LocalUserData,
        Desktop,
        CommonDocuments,
        MyDocuments
    }
}
