/*
 * Registers the ESC/POS tag table for the tag-based formatter. Each bracketed placeholder, such as
 * [BOLD] or [CUT], maps to a fixed sequence of control characters that replaces it when text is
 * formatted. The base constructor runs this registration, so the table is complete before any text
 * is formatted.
 */
namespace ValnoRa.DiLand.WindowsApp.Receipts.TextFormatters
{
    internal class EscPosTextFormatter : TagBasedTextFormatter
    {
        protected override void AddTags()
        {
            AddTag("[INIT]", (char)29, (char)104, (char)255, (char)29, (char)119, (char)3, (char)29, (char)72, (char)2);
            AddTag("[NORMAL]", (char)27, (char)33, (char)0);
            AddTag("[BOLD]", (char)27, (char)69, (char)1);
            AddTag("[ITALIC]", (char)27, (char)52, (char)1);
            AddTag("[LEFT]", (char)27, (char)97, (char)0);
            AddTag("[CENTER]", (char)27, (char)97, (char)1);
            AddTag("[RIGHT]", (char)27, (char)97, (char)2);
            AddTag("[HEIGHT_2X]", (char)29, (char)33, (char)1);
            AddTag("[HEIGHT_3X]", (char)29, (char)33, (char)2);
            AddTag("[WIDTH_2X]", (char)29, (char)33, (char)16);
            AddTag("[WIDTH_3X]", (char)29, (char)33, (char)32);
            AddTag("[CUT]", (char)27, (char)105);
            AddTag("[PARTIAL_CUT]", (char)27, (char)109);
            AddTag("[CODE39]", (char)29, (char)104, (char)255, (char)29, (char)119, (char)3, (char)29, (char)107, (char)4);
            AddTag("[EAN]", (char)29, (char)107, (char)2);
            AddTag("[END]", (char)0);

            // Not a control code: the euro sign is spelled out as a word, so formatted text
            // contains no euro character.
            AddTag("€", "Euro");
        }
    }
}
