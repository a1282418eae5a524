/*
 * Converts pounds to carry weight as 1 plus pounds divided by 105.
 */
namespace ZalleZa.Core;

public static class ItemWeight
{
    public static float ToGameWeight(int pounds) => 1f + pounds / HudText.PoundsPerWeightUnit;
}
