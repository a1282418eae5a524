using System.Collections.Generic;

namespace ZalleZa.Core.Cosmetics;

// One of the plug-in's own suits; its picture is embedded in the DLL under ResourceName.
public sealed class JokeSuit
{
    public JokeSuit(string name, string resourceName, bool free, int pricePoints)
    {
        Name = name;
        ResourceName = resourceName;
        Free = free;
        PricePoints = pricePoints;
    }

    public string Name { get; }
    public string ResourceName { get; }
    /// <summary>Free suits start unlocked; the others are sold for points.</summary>
    public bool Free { get; }
    public int PricePoints { get; }
}

// The suits the plug-in adds: one free, one paid in points. The pictures are blank placeholders
// until real art exists (src/Assets, embedded by src/ZalleZa.csproj under these names).
public static class JokeSuitCatalog
{
    public static IReadOnlyList<JokeSuit> Suits { get; } = new[]
    {
        new JokeSuit("Pijama Listrado", "ZalleZa.Assets.PijamaListrado.png", true, 0),
        new JokeSuit("Fantasia de Abacaxi", "ZalleZa.Assets.FantasiaDeAbacaxi.png", false, 150),
    };
}
