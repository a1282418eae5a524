/*
 * Builds the scan label for remains: the value, followed by the killer on a new line when one is
 * known.
 */
namespace ZalleZa.Core;

public static class RemainsScanText
{
    public static string Format(int value, string killer, bool reais = false, Language language = Language.Portuguese)
    {
        var text = "Value: " + MoneyText.Format(value, reais);
        if (killer is null)
            return text;
        return text + (language == Language.English ? "\nKilled by " : "\nMorto por ") + killer;
    }
}
