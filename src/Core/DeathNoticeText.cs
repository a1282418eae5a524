/*
 * Builds a notice title and body from a list of player and cause pairs, in English or Portuguese.
 */
using System.Collections.Generic;
using System.Text;

namespace ZalleZa.Core;

// One notice for one or more deaths: the names in the title, one cause per line.
public static class DeathNoticeText
{
    public static (string Title, string Body) Build(
        IReadOnlyList<(string Player, string Cause)> deaths, Language language = Language.Portuguese)
    {
        bool english = language == Language.English;
        // A single death puts only the cause in the body, without repeating the name.
        if (deaths.Count == 1)
        {
            return english
                ? (deaths[0].Player + " died", "Cause: " + deaths[0].Cause)
                : (deaths[0].Player + " morreu", "Causa: " + deaths[0].Cause);
        }

        var names = new StringBuilder();
        for (int i = 0; i < deaths.Count; i++)
        {
            // For A, B, C this gives 'A, B and C': the last name is joined by 'and', earlier ones
            // by commas.
            if (i > 0)
                names.Append(i == deaths.Count - 1 ? (english ? " and " : " e ") : ", ");
            names.Append(deaths[i].Player);
        }
        names.Append(english ? " died" : " morreram");

        var rows = new List<string>(deaths.Count);
        for (int i = 0; i < deaths.Count; i++)
            rows.Add(deaths[i].Player + ": " + deaths[i].Cause);
        // The rows are joined by TipBody.Join, the same way the daily scoreboard joins its rows.
        return (names.ToString(), TipBody.Join(rows, language));
    }
}
