// Stand-in for the game's hud and words: a bar per creature near the player, messages to the
// player, and Localization putting each $word's text for the selected language in place.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Localization
{
    static Localization m_instance;
    public static Localization instance => m_instance ??= new Localization();
    public static event Action OnLanguageChange;
    string m_language = "English";
    readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();

    public string GetSelectedLanguage() => m_language;

    /// <summary>
    /// Empties the word list and loads none for the new language, unlike the game, which reads that
    /// language's translations; words must be added again with AddWord.
    /// </summary>
    public void SetLanguage(string language)
    {
        m_language = language;
        m_translations.Clear();
        OnLanguageChange?.Invoke();
    }

    public void AddWord(string key, string text) => m_translations[key] = text;

    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_translations.TryGetValue(m.Groups[1].Value, out var word) ? word : m.Value);

    // the words passed stand for $1, $2…
    public string Localize(string text, params string[] words)
    {
        text = Localize(text);
        for (int i = words.Length - 1; i >= 0; i--) text = text.Replace("$" + (i + 1), words[i]);
        return text;
    }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    public readonly List<string> m_shown = new List<string>();

    void Awake() => instance = this;

    /// <summary>
    /// Only records the localized text and ignores the type; the game's hud shows it on screen at
    /// the place the type names.
    /// </summary>
    public void ShowMessage(MessageType type, string text) => m_shown.Add(Localization.instance.Localize(text));
}

public class EnemyHud : MonoBehaviour
{
    public class HudData
    {
        public Character m_character;
        public GameObject m_gui;
        public TextMeshProUGUI m_name;
        public RectTransform m_level2, m_level3;
    }

    public static EnemyHud instance;
    public GameObject m_hudRoot, m_baseHud;
    public float m_maxShowDistance = 30f;
    readonly Dictionary<Character, HudData> m_huds = new Dictionary<Character, HudData>();

    void Awake()
    {
        instance = this;
        m_hudRoot = Child("HudRoot", transform);
        m_baseHud = Child("EnemyHud", transform);
        m_baseHud.SetActive(false);
        Child("Name", m_baseHud.transform).AddComponent<TextMeshProUGUI>();
        foreach (var row in new[] { "level_2", "level_3" })
        {
            var star = Child("star", Child(row, m_baseHud.transform).transform);
            star.AddComponent<Image>().color = Color.black;
            var front = Child("star_fg", star.transform).AddComponent<Image>();
            front.sprite = new Sprite();
            front.color = new Color(1f, 0.8f, 0.2f);
        }
    }

    static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        return go;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void LateUpdate()
    {
        var player = Player.m_localPlayer;
        if (player == null) return;
        foreach (var c in Character.GetAllCharacters().ToArray())
            if (c != player && Vector3.Distance(c.transform.position, player.transform.position) <= m_maxShowDistance)
                ShowHud(c, false);
        UpdateHuds(player, Time.deltaTime);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void ShowHud(Character c, bool isMount)
    {
        if (m_huds.ContainsKey(c)) return;
        var gui = Instantiate(m_baseHud, m_hudRoot.transform, false);
        gui.SetActive(true);
        m_huds.Add(c, new HudData
        {
            m_character = c,
            m_gui = gui,
            m_name = gui.transform.Find("Name").GetComponent<TextMeshProUGUI>(),
            m_level2 = (RectTransform)gui.transform.Find("level_2"),
            m_level3 = (RectTransform)gui.transform.Find("level_3"),
        });
    }

    // the level picks the star row; a bar whose creature is gone or far goes
    [MethodImpl(MethodImplOptions.NoInlining)]
    void UpdateHuds(Player player, float dt)
    {
        // Updates only the name and stars; the game's bars also show health, which this stub does
        // not build.
        var gone = new List<Character>();
        foreach (KeyValuePair<Character, HudData> pair in m_huds)
        {
            HudData value = pair.Value;
            if (value.m_character == null || Vector3.Distance(value.m_character.transform.position, player.transform.position) > m_maxShowDistance)
            {
                gone.Add(pair.Key);
                continue;
            }
            int level = value.m_character.GetLevel();
            value.m_level2.gameObject.SetActive(level == 2);
            value.m_level3.gameObject.SetActive(level == 3);
            value.m_name.text = value.m_character.GetHoverName();
        }
        foreach (var c in gone)
        {
            Destroy(m_huds[c].m_gui);
            m_huds.Remove(c);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void OnDestroy() => m_huds.Clear();
}
