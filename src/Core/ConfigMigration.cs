namespace ZalleZa.Core;

// Carries values from old config keys to new ones.
public static class ConfigMigration
{
    /// <summary>
    /// Values within 0.0001 of the old default count as unchanged, so small float drift of a
    /// default is never carried.
    /// </summary>
    private const float Epsilon = 0.0001f;

    // The value to carry into a new key, or null when it is still the old default - in
    // which case the new default is the honest choice and nothing should be written.
    // NaN is never carried.
    public static float? CustomValue(float oldValue, float oldDefault)
    {
        if (float.IsNaN(oldValue) || System.Math.Abs(oldValue - oldDefault) < Epsilon)
            return null;
        return oldValue;
    }
}
