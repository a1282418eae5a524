using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZalleZa.Core;

namespace ZalleZa.Tests.Core;

public class MonsterCatalogResolveTests
{
    [Fact]
    public void ExactClassNameGivesItsEntry() =>
        Assert.Equal("Thumper", MonsterCatalog.Resolve(new[] { "CrawlerAI" }).DisplayName);

    [Fact]
    public void SubclassOfAKnownEnemyGetsTheBaseClassEntry() =>
        Assert.Equal("HoarderBugAI", MonsterCatalog.Resolve(new[] { "ModdedBug", "HoarderBugAI" }).Key);

    [Fact]
    public void MostDerivedKnownNameWins() =>
        Assert.Equal("CrawlerAI", MonsterCatalog.Resolve(new[] { "CrawlerAI", "HoarderBugAI" }).Key);

    [Theory]
    [InlineData("SomeModMonster")]
    [InlineData("crawlerai")]
    public void UnknownMonsterFallsBackToOther(string name)
    {
        MonsterEntry entry = MonsterCatalog.Resolve(new[] { name });
        Assert.Equal(MonsterTier.Other, entry.Tier);
        Assert.Same(MonsterCatalog.Entries.Last(), entry);
    }

    [Fact]
    public void NoNamesFallsBackToOther() =>
        Assert.Equal(MonsterTier.Other, MonsterCatalog.Resolve(Array.Empty<string>()).Tier);
}

public class RemainsDeathRuleTests
{
    [Theory]
    // isHost, enabled, animation, destroyed, canBeDestroyed, destroyOnDeath, expected
    [InlineData(false, true, true, false, false, false, RemainsTiming.None)]
    [InlineData(true, false, true, false, false, false, RemainsTiming.None)]
    [InlineData(false, true, true, true, true, true, RemainsTiming.None)]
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
        var rng = new Random(1234);
        var seen = new HashSet<int>();
        for (int i = 0; i < 2000; i++) seen.Add(ValueRoller.Roll(a, b, rng));
        Assert.Equal(new[] { 5, 6, 7, 8, 9 }, seen.OrderBy(v => v));
    }

    [Fact]
    public void EqualEndsGiveThatValue() => Assert.Equal(7, ValueRoller.Roll(7, 7, new Random(1)));

    [Fact]
    public void TopOfTheIntRangeDoesNotOverflow() =>
        Assert.InRange(ValueRoller.Roll(int.MaxValue - 1, int.MaxValue, new Random(3)), int.MaxValue - 1, int.MaxValue);
}

public class RemainsLedgerTests
{
    [Fact]
    public void AKeyIsClaimedOnceUntilCleared()
    {
        var ledger = new RemainsLedger();
        Assert.True(ledger.TryClaim(42));
        Assert.False(ledger.TryClaim(42));
        Assert.True(ledger.TryClaim(43));
        ledger.Clear();
        Assert.True(ledger.TryClaim(42));
    }
}
