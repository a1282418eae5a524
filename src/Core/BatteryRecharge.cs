using System;

namespace ZalleZa.Core
{
    // Recharge the held item's battery over time.
    public static class BatteryRecharge
    {
        public static float Next(float charge, float deltaSeconds, float secondsToFull)
        {
            // A time-to-full of zero, below zero or NaN fills the battery at once.
            if (secondsToFull <= 0f || float.IsNaN(secondsToFull))
                return 1f;
            if (charge >= 1f)
                return 1f;

            // Negative time counts as 0. Example: charge 0.5, 2 s, 10 s to full -> 0.5 + 0.2 =
            // 0.7, capped at 1.
            float amount = Math.Max(0f, deltaSeconds) / secondsToFull;
            return Math.Min(1f, Math.Max(0f, charge) + amount);
        }
    }

    // Throttle: sync at most every IntervalSeconds,
    // and always when a battery completes so the full state is not lost.
    public static class SyncThrottle
    {
        public const float IntervalSeconds = 1f;

        public static bool ShouldSync(float now, float lastSyncAt, bool reachedFull)
        {
            // Reaching full bypasses the 1 s interval, so the full state is always sent.
            return reachedFull || now - lastSyncAt >= IntervalSeconds;
        }
    }
}
