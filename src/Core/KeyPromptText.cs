using System;
using System.Collections.Generic;
using System.Text;

namespace ZalleZa.Core;

// Prompt text is written with default keys as tokens - "[E]", "[LMB]" - and these are
// replaced at display time with the player's own bindings.
public static class KeyPromptText
{
    /// <summary>
    /// Null for a blank binding, so KeysByToken drops it and the token stays as written.
    /// </summary>
    public static string KeyName(string bindingDisplay)
    {
        if (string.IsNullOrWhiteSpace(bindingDisplay))
            return null;
        return bindingDisplay.Trim().ToUpperInvariant();
    }

    // Tokens in interaction prompts and the action each stands for.
    public static IReadOnlyDictionary<string, string> CursorActions { get; } = new Dictionary<string, string>
    {
        ["E"] = "Interact",
        ["LMB"] = "Interact",
    };

    // Prompts that name the held item's button and are left as they are.
    private static readonly string[] CursorTipsWithItemButton = { "Use key" };

    /// <summary>
    /// E and LMB map to item actions here, not to Interact as in CursorActions, so each prompt kind
    /// needs its own table.
    /// </summary>
    public static IReadOnlyDictionary<string, string> ItemTipActions { get; } = new Dictionary<string, string>
    {
        ["LMB"] = "ActivateItem",
        ["Q"] = "ItemSecondaryUse",
        ["E"] = "ItemTertiaryUse",
        ["G"] = "Discard",
        ["Z"] = "InspectItem",
    };

    // Token -> bound key; actions without a key are left out.
    public static Dictionary<string, string> KeysByToken(
        IReadOnlyDictionary<string, string> actionsByToken, Func<string, string> keyForAction)
    {
        var keysByToken = new Dictionary<string, string>();
        foreach (var pair in actionsByToken)
        {
            string key = keyForAction(pair.Value);
            if (key != null)
                keysByToken[pair.Key] = key;
        }
        return keysByToken;
    }

    public static string RewriteCursorTip(string text, IReadOnlyDictionary<string, string> keysByToken)
    {
        // A prompt starting with a listed prefix, matched ordinally and case-sensitively, is
        // returned unchanged.
        if (!string.IsNullOrEmpty(text))
        {
            foreach (string withItemButton in CursorTipsWithItemButton)
            {
                if (text.StartsWith(withItemButton, StringComparison.Ordinal))
                    return text;
            }
        }
        return Rewrite(text, keysByToken);
    }

    public static string Rewrite(string text, IReadOnlyDictionary<string, string> keysByToken)
    {
        if (string.IsNullOrEmpty(text))
            return text;

        // Allocate only once a token has actually been found AND has a different key;
        // otherwise the original reference is returned.
        StringBuilder builder = null;
        int copied = 0;
        int open = text.IndexOf('[');
        while (open >= 0)
        {
            int close = text.IndexOf(']', open + 1);
            // An unclosed bracket ends the scan; the rest is copied as is.
            if (close < 0)
                break;
            // Whitespace is trimmed only for lookup, so "[ E ]" finds E and is rewritten as "[E]".
            string token = text.Substring(open + 1, close - open - 1).Trim();
            if (keysByToken.TryGetValue(token, out string key) && !IsSameText(text, open, close, key))
            {
                if (builder is null)
                    builder = new StringBuilder(text.Length + 8);
                builder.Append(text, copied, open - copied).Append('[').Append(key).Append(']');
                copied = close + 1;
            }
            // The scan resumes after the closing bracket, so brackets inside an inserted key are
            // never rescanned.
            open = text.IndexOf('[', close + 1);
        }

        return builder is null ? text : builder.Append(text, copied, text.Length - copied).ToString();
    }

    /// <summary>
    /// Compares the untrimmed bracket contents with the key, ordinally.
    /// </summary>
    private static bool IsSameText(string text, int open, int close, string key) =>
        close - open - 1 == key.Length && string.CompareOrdinal(text, open + 1, key, 0, key.Length) == 0;
}
