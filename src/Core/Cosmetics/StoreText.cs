using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace ZalleZa.Core.Cosmetics;

// Rewrites the terminal's store text (lines like "* Green suit  //  Price: $60") so the
// cosmetics show their price in points.
public static class StoreText
{
    public const string PointsMarker = "[quadenexPoints]";

    // A credit price: "$" then digits, spaces allowed between them.
    private static readonly Regex Money = new Regex(@"\$\s*\d+", RegexOptions.CultureInvariant);

    /// <summary>Each line naming a priced item gets its "$N" replaced by the item's points; other lines stay.</summary>
    public static string ShowPointPrices(string text, IReadOnlyDictionary<string, int> priceByName, Language lang)
    {
        if (string.IsNullOrEmpty(text) || priceByName == null || priceByName.Count == 0) return text;
        string[] lines = text.Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            Match money = Money.Match(lines[i]);
            if (!money.Success) continue;
            // The name stands before its price; the longest name found wins, so "Suit XL" is not
            // priced as "Suit".
            string before = lines[i].Substring(0, money.Index);
            string best = null;
            foreach (KeyValuePair<string, int> entry in priceByName)
                if (ContainsWord(before, entry.Key) && (best == null || entry.Key.Length > best.Length))
                    best = entry.Key;
            if (best == null) continue;
            lines[i] = before + PriceText(priceByName[best], lang) + lines[i].Substring(money.Index + money.Length);
        }
        return string.Join("\n", lines);
    }

    /// <summary>A balance line at the top of a store page (after its leading blank lines), once.</summary>
    public static string AddPointsHeader(string text, int balance, Language lang)
    {
        string header = CosmeticTexts.Format(lang, "header", balance.ToString(CultureInfo.InvariantCulture));
        if (text.IndexOf(header, StringComparison.Ordinal) >= 0) return text;
        int start = 0;
        while (start < text.Length && (text[start] == '\n' || text[start] == '\r')) start++;
        return text.Substring(0, start) + header + "\n\n" + text.Substring(start);
    }

    /// <summary>
    /// The purchase confirmation names the cost in points: its first "$N" becomes the points. The
    /// game's confirmation text always carries the price, so a text without one stays as it is.
    /// </summary>
    public static string ShowConfirmCost(string text, int price, Language lang)
    {
        Match money = Money.Match(text);
        if (!money.Success) return text;
        return text.Substring(0, money.Index) + PriceText(price, lang) + text.Substring(money.Index + money.Length);
    }

    public static string FillPointsMarker(string text, int balance)
        => string.IsNullOrEmpty(text) ? text
            : text.Replace(PointsMarker, balance.ToString(CultureInfo.InvariantCulture));

    private static string PriceText(int points, Language lang)
        => CosmeticTexts.Format(lang, "price", points.ToString(CultureInfo.InvariantCulture));

    // The name as a whole word (case ignored): "Bee suit" is not found inside "Honeybee suits".
    private static bool ContainsWord(string line, string name)
    {
        if (string.IsNullOrWhiteSpace(name)) return false;
        name = name.Trim();
        for (int at = line.IndexOf(name, StringComparison.OrdinalIgnoreCase); at >= 0;
             at = line.IndexOf(name, at + 1, StringComparison.OrdinalIgnoreCase))
        {
            int end = at + name.Length;
            if ((at == 0 || !char.IsLetterOrDigit(line[at - 1])) && (end == line.Length || !char.IsLetterOrDigit(line[end])))
                return true;
        }
        return false;
    }
}
