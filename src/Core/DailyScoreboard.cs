/*
 * Keeps a per-day tally of kills and remains value for each player, counting each box id at most
 * once, and renders it as text sorted by value. TryAdd credits a player and Exclude blocks a box
 * without crediting anyone. NewDay drops the totals but keeps the box ids, while Clear forgets
 * both.
 */
using System;
using System.Collections.Generic;

namespace ZalleZa.Core;

public readonly struct ScoreLine
{
    public ScoreLine(string player, int kills, int value)
    {
        Player = player;
        Kills = kills;
        Value = value;
    }

    public string Player { get; }
    public int Kills { get; }
    public int Value { get; }
}

// Kills and remains value per player for the current day.
public sealed class DailyScoreboard
{
    // Each box is counted only once.
    private readonly HashSet<int> _countedBoxes = new();
    /// <summary>
    /// With the ordinal comparer, names that differ only in case count as separate players.
    /// </summary>
    private readonly Dictionary<string, (int Kills, int Value)> _byPlayer =
        new(StringComparer.Ordinal);

    public bool TryAdd(int boxInstanceId, string player, int value)
    {
        // A box id seen before, whether it was added or excluded, is refused and changes no total.
        if (!_countedBoxes.Add(boxInstanceId))
            return false;
        // A missing player leaves current at (0, 0), so the first box gives (1, value); a box
        // worth 30 followed by one worth 20 gives (2, 50).
        _byPlayer.TryGetValue(player, out var current);
        _byPlayer[player] = (current.Kills + 1, current.Value + value);
        return true;
    }

    public IReadOnlyList<ScoreLine> Lines()
    {
        var lines = new List<ScoreLine>(_byPlayer.Count);
        foreach (var pair in _byPlayer)
            lines.Add(new ScoreLine(pair.Key, pair.Value.Kills, pair.Value.Value));
        // Sorts highest value first; equal values fall back to ordinal name order, so the listing
        // comes out the same between calls.
        lines.Sort((a, b) =>
        {
            int byValue = b.Value.CompareTo(a.Value);
            return byValue != 0 ? byValue : string.CompareOrdinal(a.Player, b.Player);
        });
        return lines;
    }

    public string Format(bool reais = false, Language language = Language.Portuguese)
    {
        var lines = Lines();
        var rows = new List<string>(lines.Count);
        foreach (var line in lines)
            rows.Add(line.Player + ": " + line.Kills + MonsterCount(line.Kills, language) + ", " +
                     MoneyText.Format(line.Value, reais));
        return TipBody.Join(rows, language);
    }

    public static string Header(Language language) =>
        language == Language.English ? "Today's kills" : "Placar do dia";

    private static string MonsterCount(int kills, Language language) => language switch
    {
        Language.English => kills == 1 ? " monster" : " monsters",
        _ => kills == 1 ? " monstro" : " monstros",
    };

    // Marks a box as counted without crediting anyone.
    public void Exclude(int boxInstanceId) => _countedBoxes.Add(boxInstanceId);

    // Clears the totals; boxes already counted stay counted.
    public void NewDay() => _byPlayer.Clear();

    public void Clear()
    {
        _countedBoxes.Clear();
        _byPlayer.Clear();
    }
}
