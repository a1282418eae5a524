/*
 * Formats the HUD strings for slot values, health and carried weight.
 */
using System;
using System.Globalization;

namespace ZalleZa.Core;

public static class HudText
{
    internal const float PoundsPerWeightUnit = 105f;
    private const double KilogramsPerPound = 0.4536;

    public static string ScrapValue(int value, bool isScrap, bool reais = false) =>
        isScrap && value > 0 ? MoneyText.Format(value, reais) : "";

    /// <summary>
    /// Health below zero is shown as 0; the maximum is printed as given.
    /// </summary>
    public static string Health(int health, int maxHealth = 100) =>
        Math.Max(0, health).ToString(CultureInfo.InvariantCulture) + "/" +
        maxHealth.ToString(CultureInfo.InvariantCulture);

    // PlayerControllerB.carryWeight is 1 + total weight / 105 (ItemWeight.ToGameWeight).
    public static string Weight(float carryWeight, bool kilograms)
    {
        // Excess weight units are clamped to 0..100, multiplied by 105 and rounded to even. For
        // example, carryWeight 1.5 gives 52.5, shown as 52 lb, and 52 times 0.4536 rounds to 24
        // kg.
        double pounds = Math.Round(
            Math.Min(Math.Max(carryWeight - 1f, 0f), 100f) * PoundsPerWeightUnit, MidpointRounding.ToEven);
        if (!kilograms)
            return pounds.ToString("0", CultureInfo.InvariantCulture) + " lb";
        double kilos = Math.Round(pounds * KilogramsPerPound, MidpointRounding.ToEven);
        return kilos.ToString("0", CultureInfo.InvariantCulture) + " kg";
    }
}
