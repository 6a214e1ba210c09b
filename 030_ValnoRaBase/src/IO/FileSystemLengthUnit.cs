/*
 * Length units, where the spelling variants are aliases that share the value of KiloBytes or
 * MegaBytes.
 */
namespace ValnoRa.Base.IO
{
    public enum FileSystemLengthUnit
    {
        Bytes,
        KiloBytes,
        MegaBytes,
        Kilobytes = KiloBytes,
        Kilobyte = KiloBytes,
        MB = MegaBytes,
        Megabytes = MegaBytes
    }
}
