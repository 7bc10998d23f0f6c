namespace RaldaDor;

/// <summary>
/// When the display calls attention to a creature: for a while after it is tamed or gains a
/// level. Kept apart from the graphics so it is testable without a game running.
/// </summary>
internal sealed class HudNotice
{
    private const float Showing = 6f;

    private bool _tamed;
    private int _level;

    /// <summary>The time until which the notice shows.</summary>
    public float Until { get; private set; }

    /// <summary>Whether the notice is for a new level rather than a new tame.</summary>
    public bool LevelUp { get; private set; }

    public HudNotice(bool tamed, int level)
    {
        _tamed = tamed;
        _level = level;
    }

    /// <summary>Takes in the creature's current state and starts a notice when it changed for the better.</summary>
    public void Observe(bool tamed, int level, float now)
    {
        if (!tamed)
        {
            Until = 0f;
        }
        else if (!_tamed || level > _level)
        {
            LevelUp = _tamed && level > _level;
            Until = now + Showing;
        }

        _tamed = tamed;
        _level = level;
    }
}
