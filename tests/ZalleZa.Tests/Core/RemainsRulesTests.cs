/*
 * Checks three rules behind monster remains. MonsterCatalog.Resolve picks an entry from a list of
 * type names, RemainsDeathRule decides whether and when remains appear, and ValueRoller draws a
 * value from a range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalleZa.Core;

namespace ZalleZa.Tests.Core;

public class MonsterCatalogResolveTests
{
    [Fact]
    public void MostDerivedKnownNameWins_UnknownFallsBackToOther()
    {
        // The first name in the list that the catalog knows wins. An unknown first name, such as
        // ModdedBug, is passed over.
        Assert.Equal("Thumper", MonsterCatalog.Resolve(new[] { "CrawlerAI", "HoarderBugAI" }).DisplayName);
        Assert.Equal("HoarderBugAI", MonsterCatalog.Resolve(new[] { "ModdedBug", "HoarderBugAI" }).Key);
        MonsterEntry other = MonsterCatalog.Resolve(new[] { "SomeModMonster" });
        Assert.Equal(MonsterTier.Other, other.Tier);
        // A list with no known name resolves to the catalog's last entry, whose tier is Other.
        Assert.Same(MonsterCatalog.Entries.Last(), other);
    }
}

public class RemainsDeathRuleTests
{
    /// <summary>
    /// Only the host with the feature enabled gets remains. A destroyed enemy goes at once only if
    /// it can be destroyed. Destroying on death, or having no death animation, also means at once.
    /// </summary>
    [Theory]
    // isHost, enabled, animation, destroyed, canBeDestroyed, destroyOnDeath, expected
    [InlineData(false, true, true, false, false, false, RemainsTiming.None)]
    [InlineData(true, false, true, false, false, false, RemainsTiming.None)]
    [InlineData(true, true, true, false, false, false, RemainsTiming.AfterDeathAnimation)]
    [InlineData(true, true, true, true, false, false, RemainsTiming.AfterDeathAnimation)]
    [InlineData(true, true, true, true, true, false, RemainsTiming.Immediately)]
    [InlineData(true, true, true, false, false, true, RemainsTiming.Immediately)]
    [InlineData(true, true, false, false, false, false, RemainsTiming.Immediately)]
    public void DecidesWhetherAndWhen(bool host, bool enabled, bool animation, bool destroyed,
        bool canBeDestroyed, bool destroyOnDeath, RemainsTiming expected) =>
        Assert.Equal(expected, RemainsDeathRule.Decide(host, enabled, animation, destroyed, canBeDestroyed, destroyOnDeath));
}

public class ValueRollerTests
{
    [Theory]
    [InlineData(5, 9)]
    [InlineData(9, 5)]
    public void RollsCoverTheInclusiveRangeWhicheverEndIsLarger(int a, int b)
    {
        // The fixed seed keeps the 2000 draws repeatable, and both argument orders must reach
        // every value from 5 through 9.
        var rng = new Random(1234);
        var seen = new HashSet<int>();
        for (int i = 0; i < 2000; i++) seen.Add(ValueRoller.Roll(a, b, rng));
        Assert.Equal(new[] { 5, 6, 7, 8, 9 }, seen.OrderBy(v => v));
    }

    /// <summary>
    /// A span from 0 to int.MaxValue inclusive holds one more value than int can count, so the roll
    /// must not overflow.
    /// </summary>
    [Fact]
    public void TheWholeIntRangeDoesNotOverflow() =>
        Assert.InRange(ValueRoller.Roll(0, int.MaxValue, new Random(3)), 0, int.MaxValue);
}
