/*
 * Turns a string with bracket tags into WPF inlines. [B]/[/B] switch bold and [I]/[/I] switch
 * italic, [N] resets both, and [NL] inserts a line break. Tags match case-insensitively, and an
 * unknown tag is dropped without changing formatting. Text after the last '[' with no closing ']'
 * becomes plain text.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace ValnoRa.Base
{
  public static class WpfUtils
  {
    public static List<Inline> GetFormattedInlines(string str)
    {
      // Example: "[B]Hi[/B] x" gives an empty normal run, a bold "Hi", then a normal " x";
      // adjacent tags always yield empty runs.
      str = "[N]" + str; //Normal
      var inlines = new List<Inline>();
      var weight = FontWeights.Normal;
      var style = FontStyles.Normal;
      while (!string.IsNullOrEmpty(str))
      {
        int i = str.IndexOf(']');
        if (i < 0)
        {
          inlines.Add(new Run(str) { FontWeight = weight, FontStyle = style });
          break;
        }
        string format = str.Substring(0, i + 1).ToUpper();
        str = str.Substring(format.Length);
        if (format == "[NL]")
        {
          // "[NULL]" matches no known tag, so the next pass emits the following text with the
          // current formatting unchanged.
          str = "[NULL]" + str;
          inlines.Add(new LineBreak());
          continue;
        }
        var txt = str; //No [ left so go till end
        if (str.Contains('['))
          txt = str.Substring(0, str.IndexOf('['));
        var run = new Run();
        inlines.Add(run);
        if (format == "[N]")
        {
          weight = FontWeights.Normal;
          style = FontStyles.Normal;
        }
        else if (format == "[B]")
          weight = FontWeights.Bold;
        else if (format == "[/B]")
          weight = FontWeights.Normal;
        else if (format == "[I]")
          style = FontStyles.Italic;
        else if (format == "[/I]")
          style = FontStyles.Normal;
        run.FontWeight = weight;
        run.FontStyle = style;
        run.Text = txt;
        str = str.Substring(txt.Length);
      }

      return inlines;
    }
  }
}
