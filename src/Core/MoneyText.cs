using System.Globalization;
using System.Text;

namespace ZalleZa.Core;

// Amounts as the game writes them, with only the symbol swapped for reais: the number stays the game's.
public static class MoneyText
{
    public static string Format(int value, bool reais) =>
        (reais ? "R$" : "$") + value.ToString(CultureInfo.InvariantCulture);

    // A "$" amount becomes "R$"; one already in reais stays. Scanner texts are rewritten every frame
    // and written back only when the instance changes, so an unchanged text returns the same instance.
    public static string ToReais(string text) => Swap(text, toReais: true);

    // The reverse, with the same rule about the instance.
    public static string ToDollars(string text) => Swap(text, toReais: false);

    private static string Swap(string text, bool toReais)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0)
            return text;
        StringBuilder? sb = null;
        int copied = 0;
        for (int i = 0; i < text.Length; i++)
        {
            // Only "$" followed by a digit is an amount; a lone "$" is left alone.
            if (text[i] != '$' || i + 1 >= text.Length || !char.IsDigit(text[i + 1]))
                continue;
            bool isReais = i > 0 && text[i - 1] == 'R';
            if (isReais == toReais)
                continue;
            sb ??= new StringBuilder(text.Length + 4);
            // To reais inserts the "R"; to dollars drops the "R" before the "$".
            int end = toReais ? i : i - 1;
            sb.Append(text, copied, end - copied).Append(toReais ? "R" : "");
            copied = end + (toReais ? 0 : 1);
        }
        return sb is null ? text : sb.Append(text, copied, text.Length - copied).ToString();
    }
}
