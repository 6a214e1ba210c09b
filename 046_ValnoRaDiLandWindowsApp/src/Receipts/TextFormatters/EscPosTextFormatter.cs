/*
 * Supplies the command table for the tag-based formatter. Every tag from [INIT] to [END] that
 * appears in receipt text is replaced by its fixed control-character sequence, and the euro sign
 * is replaced by a word. The table is filled once, from the base constructor, before any text is
 * formatted.
 */
namespace ValnoRa.DiLand.WindowsApp.Receipts.TextFormatters
{
    class EscPosTextFormatter : TagBasedTextFormatter
    {
        protected override void AddTags()
        {
            AddTag("[INIT]", (char) 0x1d,(char)0x68,(char)0xff, (char)0x1d, (char)0x77, (char)0x03, (char)0x1d, (char)0x48, (char)0x02);
            AddTag("[NORMAL]", (char)0x1b, (char)0x21, (char)0x00);
            AddTag("[BOLD]", (char)0x1b, (char)0x45, (char)0x01);
            AddTag("[ITALIC]", (char)0x1b, (char)0x34, (char)0x01);
            AddTag("[LEFT]", (char)0x1b, (char)0x61, (char)0x00);
            AddTag("[CENTER]", (char)0x1b, (char)0x61, (char)0x01);
            AddTag("[RIGHT]", (char)0x1b, (char)0x61, (char)0x02);
            AddTag("[HEIGHT_2X]", (char)0x1d, (char)0x21, (char)0x01);
            AddTag("[HEIGHT_3X]", (char)0x1d, (char)0x21, (char)0x02);
            AddTag("[WIDTH_2X]", (char)0x1d, (char)0x21, (char)0x10);
            AddTag("[WIDTH_3X]", (char)0x1d, (char)0x21, (char)0x20);
            AddTag("[CUT]", (char)0x1b, (char)0x69);
            AddTag("[PARTIAL_CUT]", (char)0x1b, (char)0x6d);
            AddTag("[CODE39]", (char)0x1d, (char)0x68,(char)0xff, (char)0x1d, (char)0x77, (char)0x03, (char)0x1d, (char)0x6b, (char)0x04);
            AddTag("[EAN]", (char)0x1d, (char)0x6b, (char)0x02);
            // [END] becomes a single character with value zero.
            AddTag("[END]", (char)0);
            // Each tag is registered once; registering the same tag twice would make the base
            // Dictionary.Add throw during construction.
            AddTag("€", "Euro");
        }
    }
}
