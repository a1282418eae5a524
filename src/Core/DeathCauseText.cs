/*
 * Turns a CauseOfDeath number into a short English or Portuguese phrase.
 */
namespace ZalleZa.Core;

// Readable names for the game's CauseOfDeath values.
public static class DeathCauseText
{
    // Index 0.. in the game's enum order.
    private static readonly string[] Portuguese =
    {
        "causa desconhecida", "espancado", "queda", "explosão", "estrangulado", "sufocado",
        "dilacerado", "baleado", "esmagado", "afogado", "abandonado na lua", "eletrocutado",
        "chutado", "queimado", "esfaqueado", "ventilador", "inércia", "cortado ao meio", "arranhado",
    };

    /// <summary>
    /// This table must keep the same length and order as the Portuguese one, since both are indexed
    /// by the same number.
    /// </summary>
    private static readonly string[] English =
    {
        "unknown cause", "bludgeoned", "fall", "blast", "strangled", "suffocated",
        "mauled", "shot", "crushed", "drowned", "abandoned on the moon", "electrocuted",
        "kicked", "burned", "stabbed", "fan", "inertia", "snipped in half", "scratched",
    };

    public static string For(int causeOfDeath, Language language = Language.Portuguese)
    {
        var table = language == Language.English ? English : Portuguese;
        // Any number outside the table, negative ones included, falls back to entry 0; any
        // language other than English reads the Portuguese table.
        return causeOfDeath >= 0 && causeOfDeath < table.Length ? table[causeOfDeath] : table[0];
    }
}
