using System.Collections.Generic;
using System.Globalization;

namespace ZalleZa.Core.Cosmetics;

// The cosmetics' player-facing texts in both languages; {0}, {1} are the args in order.
public static class CosmeticTexts
{
    private static readonly Dictionary<string, string> English = new()
    {
        ["sale_title"] = "Cosmetic points",
        ["sale_notice"] = "+{0} points from the sale (total {1})",
        ["points_off"] = "Cosmetic points are off on this host: the store uses credits.",
        ["points_command"] = "Cosmetic points: {0}\nSelling scrap gives {1}% of the money as points.",
        ["not_enough"] = "Not enough cosmetic points: this costs {0}, you have {1}.",
        ["price"] = "{0} points",
        ["header"] = "Your cosmetic points: {0}",
    };

    private static readonly Dictionary<string, string> Portuguese = new()
    {
        ["sale_title"] = "Pontos de cosmético",
        ["sale_notice"] = "+{0} pontos pela venda (total {1})",
        ["points_off"] = "Os pontos de cosmético estão desligados neste host: a loja usa créditos.",
        ["points_command"] = "Pontos de cosmético: {0}\nVender sucata dá {1}% do dinheiro em pontos.",
        ["not_enough"] = "Pontos de cosmético insuficientes: custa {0}, você tem {1}.",
        ["price"] = "{0} pontos",
        ["header"] = "Seus pontos de cosmético: {0}",
    };

    /// <summary>An unknown key comes back as itself, so a missing text shows up instead of throwing.</summary>
    public static string Format(Language lang, string key, params string[] args)
    {
        // Every language other than English gets the Portuguese texts.
        Dictionary<string, string> table = lang == Language.English ? English : Portuguese;
        if (key == null || !table.TryGetValue(key, out string text)) return key ?? "";
        return args == null || args.Length == 0 ? text : string.Format(CultureInfo.InvariantCulture, text, args);
    }
}
