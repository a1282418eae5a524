/*
 * Gives the new keyboard path for the first two emotes, or null when the binding should stay as it
 * is.
 */
namespace ZalleZa.Core;

// Moves the first two emotes from keys 1 and 2 to keys 5 and 6.
public static class EmoteRemap
{
    public static string NewPath(string actionName, string effectivePath)
    {
        // Both checks ignore case; an emote already bound to a key other than 1 or 2 is left
        // alone.
        if (Matches(actionName, "Emote1") && Matches(effectivePath, "<Keyboard>/1"))
            return "<Keyboard>/5";
        if (Matches(actionName, "Emote2") && Matches(effectivePath, "<Keyboard>/2"))
            return "<Keyboard>/6";
        return null;
    }

    private static bool Matches(string value, string expected) =>
        System.String.Equals(value, expected, System.StringComparison.OrdinalIgnoreCase);
}
