using UnityEngine;

namespace RaldaDor;

/// <summary>
/// The judgements the display's graphics ask for, kept apart from the UI calls that need
/// a running game: whether a picture's own colours stand, and how to put something native
/// back at the size it was provided in.
/// </summary>
internal static class HudStyle
{
    /// <summary>The name's colour: the world's own, unless that is plain white.</summary>
    internal static Color NameColor(Color native, Color normal)
    {
        return native == Color.white ? normal : native;
    }

    /// <summary>Whether a picture has spoken for itself, so the colour under it stays out.</summary>
    internal static bool StarForeground(Color tint) => tint.a > 0f && (tint.r > 0f || tint.g > 0f || tint.b > 0f);

    /// <summary>How much to grow a picture the world shows native size, against how big it is meant to sit.</summary>
    internal static float RelativeScale(float wanted, float native)
    {
        return native > 0f && !float.IsInfinity(native) ? wanted / native : wanted;
    }
}
