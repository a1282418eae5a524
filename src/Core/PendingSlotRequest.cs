namespace ZalleZa.Core;

// A slot press that came inside the switch interval, kept to be applied as soon as the interval is up.
public sealed class PendingSlotRequest
{
    // Room for a slow frame or two past the interval before a kept press counts as stale.
    private const float Grace = 0.25f;

    private int _slot = -1;
    private float _time;

    // A press waits at most the interval plus a little grace; older than that it was meant for a
    // moment already gone.
    public static float MaxAgeFor(float cooldown) => cooldown + Grace;

    // A newer press replaces the kept one.
    public void Set(int slot, float time)
    {
        _slot = slot;
        _time = time;
    }

    public void Clear() => _slot = -1;

    // The kept press stays until the caller clears it; once older than maxAge it is dropped unused.
    public bool TryGet(float now, float maxAge, out int slot)
    {
        slot = _slot;
        if (_slot < 0)
            return false;
        if (now - _time > maxAge)
        {
            Clear();
            slot = -1;
            return false;
        }
        return true;
    }
}
