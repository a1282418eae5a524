using System.Collections.Generic;
using System.Text;

namespace ZalleZa.Core;

// The body of a HUD tip, one row per line. The game's tip panel only has room for a few lines, so
// past MaxRows the rest are summed up in a last line worded in the tip's language.
public static class TipBody
{
    private const int MaxRows = 5;

    public static string Join(IReadOnlyList<string> rows, Language language)
    {
        // No rows give an empty body, which callers take as "show no tip".
        if (rows.Count == 0)
            return "";
        int shown = rows.Count <= MaxRows ? rows.Count : MaxRows - 1;
        var sb = new StringBuilder();
        for (int i = 0; i < shown; i++)
            sb.Append(i > 0 ? "\n" : "").Append(rows[i]);
        int rest = rows.Count - shown;
        if (rest > 0)
            sb.Append('\n').Append(language == Language.English ? "... and " + rest + " more" : "... e mais " + rest);
        return sb.ToString();
    }
}
