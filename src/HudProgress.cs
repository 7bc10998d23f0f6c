using System;

namespace RaldaDor;

/// <summary>
/// What the level display works out before it moves the graphics, kept apart so the edges
/// are testable without a game running.
/// </summary>
internal static class HudProgress
{
    // How much of the bar is filled, with no bar to speak of left as 0 and the top level
    // shown full.

    public static float Fraction(float have, float needed, bool maximum = false)
    {
        if (maximum)
            return 1f;
        // Math.Min and Math.Max pass NaN straight through, so it is caught first; a zero or
        // negative need would give an infinite or flipped fraction.
        if (needed <= 0f || float.IsNaN(have) || float.IsNaN(needed) || float.IsInfinity(needed))
            return 0f;
        return Math.Max(0f, Math.Min(1f, have / needed));
    }

    /// <summary>The stars past the first level, never fewer than none.</summary>
    public static int Stars(int level) => Math.Max(0, level - 1);

    /// <summary>How many of the star pictures show at all; past the last picture a single one stands in.</summary>
    public static int Pictures(int level) => Stars(level) <= PictureCount ? Stars(level) : 1;

    /// <summary>
    /// With five pictures, level 6 shows five, and level 7, with six stars, shows one.
    /// </summary>
    private const int PictureCount = 5;
}
