using System;

namespace ZalleZa.Core.Cosmetics;

public static class PointsRules
{
    /// <summary>
    /// Points for money really paid at the counter, rounded down: 20 % of 500 makes 100, 20 % of 4
    /// makes 0. The caller only passes a real credit increase and the host's percent, already
    /// clamped to 0-100.
    /// </summary>
    public static int EarnedFromSale(int paid, int percent)
        // long keeps a large sale from overflowing before the division.
        => (int)((long)paid * percent / 100);

    /// <summary>The balance after paying a price above 0; never below 0.</summary>
    public static int Spend(int points, int price) => Math.Max(0, points - price);

    public static bool CanAfford(int points, int price) => points >= price;
}

public static class PurchaseRules
{
    /// <summary>
    /// The host refuses a point-priced item not yet owned when the balance does not cover it, or
    /// when the client paid in credits (its store was not in points).
    /// </summary>
    public static bool ShouldRefuse(bool byPoints, int pointPrice, bool owned, int points, bool paidInMoney)
    {
        if (!byPoints || owned) return false;
        return paidInMoney || !PointsRules.CanAfford(points, pointPrice);
    }

    /// <summary>Charged once: only when this unlock turned a not-owned, point-priced item into an owned one.</summary>
    public static bool ShouldCharge(bool byPoints, int pointPrice, bool ownedBefore, bool ownedNow)
        => byPoints && pointPrice > 0 && !ownedBefore && ownedNow;
}

public static class SaveRules
{
    /// <summary>
    /// Only the host's own (non-challenge) save is written, and only while the ship sits in orbit:
    /// during a landing the game's round values are in flux.
    /// </summary>
    public static bool ShouldSavePoints(bool isHost, bool isChallengeFile, bool inShipPhase,
        bool beganLoadingNewLevel, bool dungeonIsGenerating)
        => isHost && !isChallengeFile && inShipPhase && !beganLoadingNewLevel && !dungeonIsGenerating;
}

public static class CosmeticRules
{
    private const int SuitType = 0;
    private const int ShipObjectType = 1;

    /// <summary>
    /// Suits are always cosmetic. A ship object is a decoration when it is bought from the rotating
    /// decor selection (it has a shop node, is not always in stock); the always-in-stock ones are ship
    /// upgrades, and the furniture the ship starts with is not sold at all.
    /// </summary>
    public static bool IsCosmetic(int unlockableType, bool alreadyUnlocked, bool alwaysInStock, bool hasShopNode)
    {
        if (unlockableType == SuitType) return true;
        return unlockableType == ShipObjectType && !alreadyUnlocked && !alwaysInStock && hasShopNode;
    }
}
