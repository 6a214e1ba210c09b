/*
 * Named categories that select which information a logger records.
 */
namespace ValnoRa.Base.Logging
{
    public enum LoggerInformation
    {
        InformationsAndErrors,
        ErrorsOnly,
        NonAdvance,
        Debug,
        Info,
        Standard,
        TechnicalUser,
        Private
    }
}
