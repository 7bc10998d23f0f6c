// Stand-in for UnityEngine.UI and TextMeshPro: graphics that hold what the mod sets on them.
using UnityEngine;

namespace UnityEngine
{
    public class Sprite : Object { }
    public class Material : Object { }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool blocksRaycasts = true, interactable = true, ignoreParentGroups;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public bool preserveAspect;
    }
}

namespace TMPro
{
    /// <summary>
    /// These enums hold only the members used here, unlike TextMeshPro, whose enums have many more.
    /// </summary>
    public enum TextAlignmentOptions { Center, MidlineLeft }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow, Ellipsis }
    public enum FontStyles { Normal, Bold }
    public class TMP_FontAsset : Object { }

    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public Material fontSharedMaterial;
        public float fontSize = 14f, outlineWidth;
        public FontStyles fontStyle;
        public TextAlignmentOptions alignment;
        public TextWrappingModes textWrappingMode;
        public TextOverflowModes overflowMode;
        public bool enableAutoSizing, richText = true;
        public Color outlineColor;
    }

    public class TextMeshProUGUI : TMP_Text { }
}
