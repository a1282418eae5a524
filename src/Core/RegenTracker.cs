using System;

namespace ZalleZa.Core;

// Gradual healing: after delaySeconds without damage, one point per secondsPerPoint up to
// maxHealth. Below floor the game heals by itself, so nothing is added there.
public sealed class RegenTracker
{
    private readonly float _delay;
    private readonly float _secondsPerPoint;
    private readonly int _max;
    private readonly int _floor;

    private int _lastHealth = -1;
    private float _sinceDamage;
    private float _progress;

    public RegenTracker(float delaySeconds, float secondsPerPoint, int maxHealth, int floor)
    {
        _delay = delaySeconds;
        _secondsPerPoint = secondsPerPoint;
        _max = maxHealth;
        _floor = floor;
    }

    // Returns the whole points to add now; the caller adds them to health.
    public int Tick(int health, float deltaTime)
    {
        // Any damage (health lower than last seen) restarts the wait.
        bool damaged = _lastHealth >= 0 && health < _lastHealth;
        _lastHealth = health;
        if (damaged)
        {
            _sinceDamage = 0f;
            _progress = 0f;
            return 0;
        }

        float before = _sinceDamage;
        _sinceDamage += deltaTime;
        if (health >= _max || health < _floor || _sinceDamage < _delay)
        {
            _progress = 0f;
            return 0;
        }

        // Only the time past the delay counts towards points.
        _progress += _sinceDamage - Math.Max(before, _delay);
        int points = (int)(_progress / _secondsPerPoint);
        _progress -= points * _secondsPerPoint;
        if (points >= _max - health)
        {
            points = _max - health;
            _progress = 0f;
        }
        _lastHealth = health + points;
        return points;
    }

    // Forgets the last health and restarts the wait (after death or with the option off).
    public void Reset()
    {
        _lastHealth = -1;
        _sinceDamage = 0f;
        _progress = 0f;
    }
}
