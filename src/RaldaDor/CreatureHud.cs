/*
 * Swaps the game's enemy health bar for non-player, non-boss creatures that are not shown as
 * mounts, putting a custom readout under each native bar's GameObject through Harmony postfixes on
 * EnemyHud. The ShowHud postfix builds a Bar at once when the native bar is active, otherwise it
 * queues the character in Pending. The LateUpdate postfix first builds queued bars whose hierarchy
 * has activated, then applies size and refreshes each live bar at most every 0.1 seconds, and
 * drops entries whose character or native object is gone. The native bar stays in place but is
 * faded to zero alpha through a CanvasGroup, while the custom root ignores parent groups. A failed
 * build restores the native bar and records its GameObject in Failed, and OnDestroy empties every
 * shared static collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RaldaDor
{
  /// <summary>
  /// Pinned, non-interactive creature readout drawn in place of the native enemy bar.
  /// </summary>
  internal static class CreatureHud
  {
    // EnemyHud's private per-character state, looked up once.
    private static readonly FieldInfo Huds = AccessTools.Field( typeof( EnemyHud ), "m_huds" );
    /// <summary>
    /// The nested HudData type; each value in m_huds is one of these, and the fields below are read
    /// from it by reflection.
    /// </summary>
    private static readonly Type Data = AccessTools.Inner( typeof( EnemyHud ), "HudData" );
    private static readonly FieldInfo Gui = AccessTools.Field( Data, "m_gui" );
    private static readonly FieldInfo Name = AccessTools.Field( Data, "m_name" );
    /// <summary>
    /// Star rows of the native bar; Make looks up the star graphic under the first, and CopyStyle
    /// counts the children of both to detect changes.
    /// </summary>
    private static readonly FieldInfo OneStar = AccessTools.Field( Data, "m_level2" );
    private static readonly FieldInfo TwoStars = AccessTools.Field( Data, "m_level3" );
    /// <summary>
    /// Make gives the custom root this name, and Undo finds it by the same name, so the two must
    /// match.
    /// </summary>
    private const string RootName = "RaldaDor_CreatureHud";

    // The getter is private; bind it once as a delegate.
    private static readonly Func<Tameable, int> Tameness = AccessTools.MethodDelegate<Func<Tameable, int>>(
      AccessTools.Method( typeof( Tameable ), "GetTameness" ) );
    /// <summary>
    /// Gold colours the fallback stars, the progress fill and most status text; Back colours the
    /// frames; Enemy and Friend colour the health fill and tamed status.
    /// </summary>
    private static readonly Color Gold = new Color( 1f, 0.817f, 0.338f );
    private static readonly Color Back = new Color( 0.176f, 0.176f, 0.176f, 1f );
    private static readonly Color Enemy = new Color( 1f, 0.333f, 0.333f );
    private static readonly Color Friend = new Color( 0.264f, 1f, 0.125f );
    /// <summary>
    /// Keyed by Character; a destroyed Unity object compares equal to null, which is how LateUpdate
    /// finds stale entries to prune.
    /// </summary>
    private static readonly Dictionary<Character, Bar> Bars = new Dictionary<Character, Bar>();
    /// <summary>
    /// Scratch list, since Bars cannot be changed while it is being enumerated.
    /// </summary>
    private static readonly List<Character> Gone = new List<Character>();
    // Native bars that could not be built. Do not probe again until the owning hud is destroyed.
    private static readonly HashSet<GameObject> Failed = new HashSet<GameObject>();
    /// <summary>
    /// Characters whose native bar existed but was inactive when shown; Ready collects the ones to
    /// remove after iterating, because a HashSet cannot change during foreach.
    /// </summary>
    private static readonly HashSet<Character> Pending = new HashSet<Character>();
    private static readonly List<Character> Ready = new List<Character>();

    /// <summary>
    /// Returns null when m_huds is not an IDictionary or holds no entry for the character.
    /// </summary>
    private static GameObject GuiOf( EnemyHud hud, Character c )
    {
      var dict = Huds.GetValue( hud ) as IDictionary;
      return dict == null || !dict.Contains( c ) ? null
        : Gui.GetValue( dict[c] ) as GameObject;
    }

    // A native bar may first appear while its hierarchy is inactive; build it once it activates.
    private static void BuildPending( EnemyHud hud )
    {
      // With the display turned off, queued builds are dropped rather than kept for later.
      if( !Settings.HealthHud.Value )
      {
        Pending.Clear();
        return;
      }
      var dict = Huds.GetValue( hud ) as IDictionary;
      foreach( var c in Pending )
      {
        // Keep waiting until the native hierarchy actually activates.
        var gui = c == null || dict == null || !dict.Contains( c ) ? null : Gui.GetValue( dict[c] ) as GameObject;
        // Entries with no native bar left, or that were already built, are retired; inactive ones
        // stay queued for the next LateUpdate.
        if( gui == null || Bars.ContainsKey( c ) )
          Ready.Add( c );
        else if( gui.activeInHierarchy )
        {
          Build( hud, c );
          Ready.Add( c );
        }
      }

      foreach( var c in Ready ) Pending.Remove( c );
      Ready.Clear();
    }

    [HarmonyPatch( typeof( EnemyHud ), "ShowHud" )]
    private static class Made
    {
      [HarmonyAfter( "zenderen.valheim.betrvalheim" )]
      private static void Postfix( EnemyHud __instance, Character c, bool isMount )
      {
        // Players, bosses, mounts and null characters keep the game's own bar.
        if( !Settings.HealthHud.Value || c == null || isMount || c.IsPlayer() || c.IsBoss() ) return;
        // A dedicated server draws no hud.
        if( ZNet.instance != null && ZNet.instance.IsDedicated() ) return;
        // A live bar already exists for this character.
        if( Bars.TryGetValue( c, out Bar existing ) && existing.Gui != null ) return;
        // A stale Bar whose Gui was destroyed falls through to here, and Build then overwrites it
        // in Bars.
        var gui = GuiOf( __instance, c );
        if( gui == null ) return;
        if( gui.activeInHierarchy )
          Build( __instance, c );
        else
          Pending.Add( c );
      }
    }

    /// <summary>
    /// Re-reads the HudData entry, so a character removed from m_huds since ShowHud is skipped
    /// quietly.
    /// </summary>
    private static void Build( EnemyHud hud, Character c )
    {
      var dict = Huds.GetValue( hud ) as IDictionary;
      if( dict == null || !dict.Contains( c ) ) return;
      var data = dict[c];
      var gui = Gui.GetValue( data ) as GameObject;
      var name = Name.GetValue( data ) as TMP_Text;
      // A native bar that has thrown once is never probed again until OnDestroy clears Failed.
      if( gui == null || name == null || Failed.Contains( gui ) ) return;
      try
      {
        Bars[c] = Make( c, gui, name, OneStar.GetValue( data ) as RectTransform,
          TwoStars.GetValue( data ) as RectTransform );
      }
      catch( Exception e )
      {
        // Remember the failure, drop destroyed entries, and restore the native bar.
        if( Failed.Count > 64 )
          Failed.RemoveWhere( w => w == null );
        // The prune above only removes destroyed objects, so Failed can still grow beyond 64 while
        // those bars stay alive.
        Failed.Add( gui );
        // Make may already have faded the native group or added children before it threw, so both
        // are undone.
        Undo( gui );
        // The flag is static and never reset, even on hud destruction, so only the first failure
        // is logged.
        if( _failureLogged ) return;

        _failureLogged = true;
        Log.Warning( "Creature display could not be built for " + c.name + "; it keeps the game's bar. " + e );
      }
    }

    /// <summary>
    /// Holds one creature's references and the last values shown; the -1 initial values make the
    /// first comparisons with real counts and levels differ, so the first pass writes everything.
    /// </summary>
    private sealed class Bar
    {
      public Character Character;
      public Tameable Tameable;
      public BaseAI Ai;
      public HudNotice Notice;
      public GameObject Gui, Root, Progress;
      public CanvasGroup Native;
      public TMP_Text OriginalName, Title, Health, Status, Count;
      public RectTransform OriginalOne, OriginalTwo, HealthFill, ProgressFill;
      public Image HealthImage, Foreground;
      public Sprite StarSprite;
      public readonly List<Image> NativeStars = new List<Image>( 8 ), Images = new List<Image>( 24 );
      public string LastName, Language;
      /// <summary>
      /// Cached child counts for CopyStyle's rescan test; setting NativeChildren to -1 forces a
      /// rescan on the next call.
      /// </summary>
      public int NativeChildren = -1, OneChildren = -1, TwoChildren = -1;
      /// <summary>
      /// NextUpdate throttles Refresh; ParentScale is the native scale last applied by ApplySize.
      /// </summary>
      public float NextUpdate, ParentScale = -1f;
      public int Hostile = -1;
      public readonly Image[] Stars = new Image[5];
      public readonly RectTransform[] StarObjects = new RectTransform[5];
      public bool Enabled = true;
      public int Hp = -1, MaxHp = -1, ShownLevel = -1, Percent = -1;
      /// <summary>
      /// StatusKind holds the 0 to 8 code chosen in Refresh, and ShownSize holds the size setting
      /// last applied.
      /// </summary>
      public int Awareness = -1, StatusKind = -1, ShownSize = -1;
    }

    private static Bar Make( Character character, GameObject gui, TMP_Text name,
      RectTransform oneStar, RectTransform twoStars )
    {
      var bar = new Bar { Character = character, Gui = gui, OriginalName = name,
        Tameable = character.GetComponent<Tameable>(), Ai = character.GetBaseAI(),
        Notice = new HudNotice( character.IsTamed(), character.GetLevel() ),
        OriginalOne = oneStar, OriginalTwo = twoStars };
      // Alpha zero hides the native bar without deactivating it, so the game keeps updating the
      // name, colour and stars that CopyStyle reads back.
      bar.Native = gui.GetComponent<CanvasGroup>();
      if( bar.Native == null )
        bar.Native = gui.AddComponent<CanvasGroup>();
      bar.Native.alpha = 0f;
      bar.Native.blocksRaycasts = false;
      bar.Native.interactable = false;

      // A 220 by 92 root anchored at the native bar's pivot and raised 12 units, with its bottom
      // edge as the pivot.
      var root = Rect( RootName, gui.transform, new Vector2( 220f, 92f ),
        new Vector2( 0f, 12f ) );
      root.anchorMin = root.anchorMax = ( (RectTransform)gui.transform ).pivot;
      root.pivot = new Vector2( 0.5f, 0f );
      bar.Root = root.gameObject;
      // Stay visible while the native bar is faded out.
      root.gameObject.AddComponent<CanvasGroup>().ignoreParentGroups = true;
      // Runs before any child exists; it only needs Root and Character to be set.
      ApplySize( bar, Settings.HealthHudSize.Value );

      bar.Title = Text( root, name, "Name", new Vector2( 220f, 26f ), new Vector2( 0f, 78f ),
        22f, Color.white );
      bar.Title.fontStyle = name.fontStyle;

      // A 200 by 16 frame whose fill is inset by 1 unit; the health text is laid over it at the
      // same height.
      var health = Box( root, "Health", new Vector2( 200f, 16f ), new Vector2( 0f, 56f ), Back );
      bar.HealthFill = Fill( health, "Life", Enemy, 1f );
      bar.HealthImage = bar.HealthFill.GetComponent<Image>();
      bar.Health = Text( root, name, "HealthText", new Vector2( 196f, 16f ),
        new Vector2( 0f, 56f ), 13f, Color.white );

      // A 3-unit-high progress strip with no border, so its fill covers the whole frame.
      var progress = Box( root, "Progress", new Vector2( 200f, 3f ), new Vector2( 0f, 44f ), Back );
      bar.Progress = progress.gameObject;
      bar.ProgressFill = Fill( progress, "ProgressFill", Gold, 0f );

      bar.Status = Text( root, name, "Status", new Vector2( 220f, 18f ), new Vector2( 0f, 9f ),
        13f, Gold );
      bar.Status.fontStyle = FontStyles.Normal;

      // Borrow the native star graphic when it is available.
      var starRoot = oneStar != null ? oneStar.Find( "star" ) : null;
      var starImage = starRoot != null ? starRoot.GetComponent<Image>() : null;
      var foreground = starRoot != null && starRoot.childCount > 0 ? starRoot.GetChild( 0 ) : null;
      // The tracked star image is the first child of the native star if one exists, otherwise the
      // star image itself; its sprite is later copied onto every custom star.
      bar.Foreground = foreground != null ? foreground.GetComponent<Image>() : starImage;
      bar.StarSprite = bar.Foreground != null ? bar.Foreground.sprite : null;
      // Five star slots are built hidden; Refresh decides how many to show and where.
      for( int i = 0; i < bar.Stars.Length; i++ )
      {
        Image star; RectTransform row;
        if( starRoot != null )
        {
          // Cloning the native star keeps its frame and foreground layers; raycasts are turned off
          // on every image in the clone.
          var clone = UnityEngine.Object.Instantiate( starRoot.gameObject, root, false );
          clone.name = "Star";
          row = (RectTransform)clone.transform;
          row.anchorMin = row.anchorMax = new Vector2( 0.5f, 0f );
          foreach( var image in clone.GetComponentsInChildren<Image>( true ) )
            image.raycastTarget = false;
          // The coloured layer is the clone's first child when present, matching how Foreground
          // was chosen.
          star = row.childCount > 0 ? row.GetChild( 0 ).GetComponent<Image>() : clone.GetComponent<Image>();
        }
        else
        {
          // Fallback is a plain gold 15 by 15 image, used when the native star cannot be found.
          row = Rect( "Star", root, new Vector2( 15f, 15f ), Vector2.zero );
          star = row.gameObject.AddComponent<Image>();
          star.color = Gold;
          star.preserveAspect = true;
          star.raycastTarget = false;
        }
        row.localScale = new Vector3( 1.2f, 1.2f, 1f );
        row.gameObject.SetActive( false );
        bar.StarObjects[i] = row;
        bar.Stars[i] = star != null ? star : row.GetComponent<Image>();
      }
      // Shows the numeric star total, only when there are more than five stars.
      bar.Count = Text( root, name, "StarCount", new Vector2( 60f, 20f ), new Vector2( 0f, 26f ),
        15f, Gold );
      bar.Count.alignment = TextAlignmentOptions.MidlineLeft;
      bar.Count.gameObject.SetActive( false );

      // Filled once here so the bar is not blank until the first throttled LateUpdate refresh.
      Refresh( bar, Time.unscaledTime );
      return bar;
    }

    /// <summary>
    /// Exceptions are swallowed because the native object may already be partly destroyed.
    /// </summary>
    private static void Undo( GameObject gui )
    {
      try
      {
        var own = gui.transform.Find( RootName );
        if( own != null ) UnityEngine.Object.Destroy( own.gameObject );
        var native = gui.GetComponent<CanvasGroup>();
        if( native == null ) return;
        // Restore the game's own bar.
        native.alpha = 1f; native.blocksRaycasts = true; native.interactable = true;
      }
      catch( Exception ) { }
    }

    // CaltabexValheim may scale the native bar; when it exposes that scale, compensate for it.
    private static Func<Character, float> _nativeScale;
    /// <summary>
    /// Makes the reflection lookup run only once; when the type or method is absent, _nativeScale
    /// stays null and the native scale is taken as 1.
    /// </summary>
    private static bool _scaleLooked;
    private static bool _failureLogged;

    /// <summary>
    /// Size is the setting as a percentage, passed to HudStyle.RelativeScale as a factor alongside
    /// the native scale; nothing is written when neither has changed.
    /// </summary>
    private static void ApplySize( Bar bar, int size )
    {
      if( !_scaleLooked )
      {
        _scaleLooked = true;
        var type = AccessTools.TypeByName( "CaltabexValheim.UI.EnemyBars" );
        var method = type == null ? null
          : AccessTools.Method( type, "GetNativeScale", new[]{ typeof( Character ) } );
        if( method != null )
          _nativeScale = AccessTools.MethodDelegate<Func<Character, float>>( method );
      }
      var inner = _nativeScale != null ? _nativeScale( bar.Character ) : 1f;
      if( bar.ShownSize == size && bar.ParentScale == inner ) return;

      bar.ShownSize = size;
      bar.ParentScale = inner;
      var scale = HudStyle.RelativeScale( size / 100f, inner );
      bar.Root.transform.localScale = new Vector3( scale, scale, 1f );
      ( (RectTransform)bar.Root.transform ).anchoredPosition =
        new Vector2( 0f, HudStyle.RelativeScale( 12f, inner ) );
    }

    /// <summary>
    /// Mirrors the native bar's name style and star colours onto the custom bar on every refresh.
    /// </summary>
    private static void CopyStyle( Bar bar )
    {
      // Follow the native star sprite; a new sprite forces a rescan.
      var starSprite = bar.Foreground != null ? bar.Foreground.sprite : bar.StarSprite;
      // A changed sprite can mean different native images match, so the cached star list is
      // invalidated.
      if( starSprite != bar.StarSprite ) { bar.StarSprite = starSprite; bar.NativeChildren = -1; }
      // Follow the native name color.
      var name = HudStyle.NameColor( bar.OriginalName.color, Color.white );
      if( bar.Title.color != name ) bar.Title.color = name;
      if( bar.Title.richText != bar.OriginalName.richText )
        bar.Title.richText = bar.OriginalName.richText;

      // Rescan the native star images only when the hierarchy or level changes.
      var childCount = bar.Gui.transform.childCount;
      var oneCount = bar.OriginalOne != null ? bar.OriginalOne.childCount : 0;
      var twoCount = bar.OriginalTwo != null ? bar.OriginalTwo.childCount : 0;
      // A change in the native child counts or in the creature's level is treated as a possible
      // change in the native stars.
      if( childCount != bar.NativeChildren || oneCount != bar.OneChildren || twoCount != bar.TwoChildren
        || bar.ShownLevel != bar.Character.GetLevel() ) {
        bar.NativeChildren = childCount; bar.OneChildren = oneCount; bar.TwoChildren = twoCount;
        bar.Images.Clear(); bar.NativeStars.Clear();
        // Fills the reusable list instead of allocating a new array.
        bar.Gui.GetComponentsInChildren<Image>( true, bar.Images );
        foreach( var image in bar.Images )
        {
          // Skips the custom root, whose cloned stars would otherwise match by name.
          if( image.transform.IsChildOf( bar.Root.transform ) ) continue;
          if( image.name.StartsWith( "star", StringComparison.OrdinalIgnoreCase ) ||
            ( bar.StarSprite != null && image.sprite == bar.StarSprite ) )
            bar.NativeStars.Add( image );
        }
        bar.Images.Clear();
      }
      // The first lit native star, active or not, gives the fallback colour when no active one is
      // found.
      int native = 0; Image reference = null;
      foreach( var image in bar.NativeStars )
        if( image != null && image.sprite == bar.StarSprite && HudStyle.StarForeground( image.color ) )
        { reference = image; break; }
      // A shared cursor gives each custom star the next active, lit native star; once those run
      // out the last match's colour is reused, and with none at all Gold is used. With two lit
      // native stars, custom stars three to five take the second one's colour.
      foreach( var image in bar.Stars )
      {
        Image match = null;
        while( native < bar.NativeStars.Count )
        {
          var candidate = bar.NativeStars[native++];
          // A destroyed native star forces a rescan next time.
          if( candidate == null ) { bar.NativeChildren = -1; continue; }
          if( candidate.gameObject.activeInHierarchy && candidate.sprite == bar.StarSprite &&
            HudStyle.StarForeground( candidate.color ) )
          {
            match = candidate;
            break;
          }
        }
        if( match != null ) reference = match; else match = reference;
        var color = match != null ? match.color : Gold;
        if( image.sprite != bar.StarSprite ) image.sprite = bar.StarSprite;
        if( image.color != color ) image.color = color;
      }
      // A white first star is shown as gold on the count label.
      var count = bar.Stars[0].color == Color.white ? Gold : bar.Stars[0].color;
      if( bar.Count.color != count ) bar.Count.color = count;
    }

    [HarmonyPatch( typeof( EnemyHud ), "LateUpdate" )]
    private static class Updated
    {
      /// <summary>
      /// Runs after other LateUpdate postfixes, so the native bar's state is final for the frame.
      /// </summary>
      [HarmonyPriority( Priority.Last )]
      private static void Postfix( EnemyHud __instance )
      {
        if( Pending.Count > 0 ) BuildPending( __instance );
        if( Bars.Count == 0 ) return;
        var enabled = Settings.HealthHud.Value;
        var size = Settings.HealthHudSize.Value;
        var now = Time.unscaledTime;
        foreach( var pair in Bars )
        {
          var bar = pair.Value;
          // The character or its native bar may be destroyed without notice.
          if( pair.Key == null || bar.Gui == null )
          {
            // Covers both a destroyed Character key and a destroyed native bar.
            Gone.Add( pair.Key );
            continue;
          }
          // Toggling the setting swaps visibility without rebuilding; a NextUpdate of zero forces
          // an immediate refresh when it is turned back on.
          if( bar.Enabled != enabled )
          {
            bar.Enabled = enabled; bar.Native.alpha = enabled ? 0f : 1f;
            bar.Native.blocksRaycasts = !enabled; bar.Native.interactable = !enabled; bar.Root.SetActive( enabled );
            bar.NextUpdate = 0f;
          }
          // Called even while disabled; ApplySize returns early when nothing has changed.
          ApplySize( bar, size );
          if( enabled && bar.Gui.activeInHierarchy && now >= bar.NextUpdate ) {
            // Refresh at most ten times a second.
            bar.NextUpdate = now + 0.1f;
            Refresh( bar, now );
          }
        }
        foreach( var c in Gone ) Bars.Remove( c );
        Gone.Clear();
      }
    }

    private static void Refresh( Bar bar, float now )
    {
      CopyStyle( bar );
      var c = bar.Character;
      // Rounded up, so 12.2 of 50 reads "13 / 50" and a creature with a fraction of a point left
      // never shows 0.
      int hp = Mathf.CeilToInt( c.GetHealth() ), max = Mathf.CeilToInt( c.GetMaxHealth() );
      if( bar.Hp != hp || bar.MaxHp != max )
      {
        bar.Hp = hp; bar.MaxHp = max;
        bar.Health.text = hp + " / " + max;
      }
      // The fill uses the unrounded values.
      SetFill( bar.HealthFill, HudProgress.Fraction( c.GetHealth(), c.GetMaxHealth(), false ) );
      var player = Player.m_localPlayer;
      // With no local player, every creature counts as hostile.
      int hostile = player == null || BaseAI.IsEnemy( player, c ) ? 1 : 0;
      if( hostile != bar.Hostile )
      {
        bar.Hostile = hostile;
        if( bar.HealthImage != null ) bar.HealthImage.color = hostile == 1 ? Enemy : Friend;
      }

      // Mark alerted creatures with "!" and those with a target with "?".
      var name = bar.OriginalName.text;
      // Alerted outranks having a target, giving 2, 1 or 0.
      int awareness = bar.Ai == null ? 0 : bar.Ai.IsAlerted() ? 2 : bar.Ai.HaveTarget() ? 1 : 0;
      if( name != bar.LastName || awareness != bar.Awareness )
      {
        bar.LastName = name; bar.Awareness = awareness;
        bar.Title.text = awareness == 2 ? name + " !" : awareness == 1 ? name + " ?" : name;
      }

      int level = c.GetLevel();
      bool tamed = c.IsTamed();
      // The notice tracks taming and level changes; its Until time and LevelUp flag choose the
      // status codes 1 and 2 below.
      bar.Notice.Observe( tamed, level, now );
      // Re-translate when the game language changes.
      var language = Localization.instance.GetSelectedLanguage();
      // Read on every refresh so that a language change re-localizes the status even when the
      // level has not changed.
      bool languageChanged = bar.Language != language;
      bar.Language = language;
      if( bar.ShownLevel != level || languageChanged )
      {
        bar.ShownLevel = level;
        // Up to five stars are laid out centred 19 units apart; with three pictures i runs 0 to 2,
        // giving x values of -19, 0 and 19. Above five stars, absolute mode shows one picture at x
        // -12 with the total in the count text at x 30.
        int total = HudProgress.Stars( level ), pictures = HudProgress.Pictures( level );
        bool absolute = total > 5;
        for( int i = 0; i < bar.StarObjects.Length; i++ )
        {
          var visible = i < pictures;
          if( bar.StarObjects[i].gameObject.activeSelf != visible )
            bar.StarObjects[i].gameObject.SetActive( visible );
          var x = absolute ? -12f : ( i - ( pictures - 1 ) * 0.5f ) * 19f;
          bar.StarObjects[i].anchoredPosition = new Vector2( x, 26f );
        }
        bar.Count.gameObject.SetActive( absolute );
        if( absolute )
        {
          bar.Count.rectTransform.anchoredPosition = new Vector2( 30f, 26f );
          bar.Count.text = total.ToString();
        }
      }

      // Tamed creatures show experience only when the Levels setting is on; untamed creatures show
      // taming progress only if they are tameable.
      var showProgress = tamed ? Settings.Levels.Value : bar.Tameable != null;
      if( bar.Progress.activeSelf != showProgress ) bar.Progress.SetActive( showProgress );
      // Tameness is clamped to 0 to 100 and scaled, so 45 gives 0.45.
      var amount = !showProgress ? 0f : tamed
        ? HudProgress.Fraction( Levels.Experience( c ), Levels.Needed( level ), level >= Levels.MaxLevel )
        : Mathf.Clamp( Tameness( bar.Tameable ), 0, 100 ) / 100f;
      SetFill( bar.ProgressFill, amount );

      // Floored, so 0.999 shows 99 rather than 100.
      int percent = Mathf.FloorToInt( amount * 100f );
      int statusKind;
      // A fresh notice outranks everything; tamed creatures report hidden, maxed or experience;
      // tameables report alerted, hungry or taming progress; anything else gets no status.
      if( now < bar.Notice.Until )
        statusKind = bar.Notice.LevelUp ? 1 : 2;
      else if( tamed )
        statusKind = !showProgress ? 3 : level >= Levels.MaxLevel ? 4 : 5;
      else if( bar.Tameable != null )
        statusKind = awareness == 2 ? 6 : bar.Tameable.IsHungry() ? 7 : 8;
      else
        statusKind = 0;
      // The text is rebuilt only when the code, the percentage or the language changes.
      if( statusKind != bar.StatusKind || percent != bar.Percent || languageChanged )
      {
        bar.StatusKind = statusKind; bar.Percent = percent;
        // Each code maps to one localization key, with the percentage passed as its argument.
        var word = statusKind == 7 ? "$bt_hud_hungry" : statusKind == 6 ? "$bt_hud_alerted"
          : statusKind == 5 ? "$bt_hud_xp" : statusKind == 4 ? "$bt_hud_max"
          : statusKind == 3 ? "$bt_hud_tamed" : statusKind == 2 ? "$bt_hud_tamed_now"
          : statusKind == 1 ? "$bt_hud_level_up" : "$bt_hud_taming";
        bar.Status.text = statusKind == 0 ? string.Empty : Localization.instance.Localize( word, percent.ToString() );
        // Green once tamed and the notice has expired, gold otherwise.
        bar.Status.color = tamed && now >= bar.Notice.Until ? Friend : Gold;
      }
    }

    /// <summary>
    /// Moves only the right anchor; with zero offsets the fill's width becomes that fraction of its
    /// inset.
    /// </summary>
    private static void SetFill( RectTransform fill, float fraction )
    {
      var max = new Vector2( fraction, 1f );
      if( fill.anchorMax != max ) fill.anchorMax = max;
    }

    /// <summary>
    /// Every static collection belongs to this one hud, so all of it is emptied when the hud goes
    /// away.
    /// </summary>
    [HarmonyPatch( typeof( EnemyHud ), "OnDestroy" )]
    private static class Destroyed
    {
      private static void Postfix()
      {
        // The hud's bars go with it.
        Bars.Clear();
        Gone.Clear();
        // Clearing Failed lets a later hud try building those bars again.
        Failed.Clear();
        Pending.Clear();
      }
    }

    /// <summary>
    /// New rects are anchored at the bottom centre of their parent, which every position in Make is
    /// measured from.
    /// </summary>
    private static RectTransform Rect( string name, Transform parent, Vector2 size, Vector2 position )
    {
      var gameObject = new GameObject( name, typeof( RectTransform ) );
      gameObject.transform.SetParent( parent, false );
      var rect = (RectTransform)gameObject.transform;
      rect.anchorMin = rect.anchorMax = new Vector2( 0.5f, 0f );
      rect.sizeDelta = size;
      rect.anchoredPosition = position;
      return rect;
    }

    private static RectTransform Box( Transform parent, string name, Vector2 size,
      Vector2 position, Color color )
    {
      var rect = Rect( name, parent, size, position );
      var image = rect.gameObject.AddComponent<Image>();
      image.color = color;
      image.raycastTarget = false;
      return rect;
    }

    /// <summary>
    /// The inset child stretches over the frame minus the border, and the fill stretches over the
    /// inset; SetFill later pulls in only the fill's right edge.
    /// </summary>
    private static RectTransform Fill( RectTransform parent, string name, Color color, float border = 2f )
    {
      // Inset the colored fill inside its frame by the given border.
      var inset = Rect( name + "Inset", parent, Vector2.zero, Vector2.zero );
      inset.anchorMin = Vector2.zero; inset.anchorMax = Vector2.one;
      inset.offsetMin = new Vector2( border, border ); inset.offsetMax = new Vector2( -border, -border );
      var fill = Box( inset, name, Vector2.zero, Vector2.zero, color );
      fill.anchorMin = Vector2.zero; fill.anchorMax = Vector2.one;
      fill.offsetMin = fill.offsetMax = Vector2.zero;
      return fill;
    }

    /// <summary>
    /// The clone inherits the native label's settings, so scale, autosizing, style and layout are
    /// reset before use.
    /// </summary>
    private static TMP_Text Text( Transform parent, TMP_Text template, string name,
      Vector2 size, Vector2 position, float fontSize, Color color )
    {
      // Clone the native label so the game's font and material carry over.
      var gameObject = UnityEngine.Object.Instantiate( template.gameObject, parent, false );
      gameObject.name = name;
      var text = gameObject.GetComponent<TMP_Text>();
      var rect = text.rectTransform;
      rect.localScale = Vector3.one;
      rect.anchorMin = rect.anchorMax = new Vector2( 0.5f, 0f ); rect.pivot = new Vector2( 0.5f, 0.5f );
      rect.sizeDelta = size; rect.anchoredPosition = position;
      text.enableAutoSizing = false;
      text.fontSize = fontSize;
      text.fontStyle = FontStyles.Bold;
      text.alignment = TextAlignmentOptions.Center;
      text.textWrappingMode = TextWrappingModes.NoWrap;
      text.overflowMode = TextOverflowModes.Ellipsis;
      text.raycastTarget = false;
      text.color = color;
      text.outlineColor = Color.black;
      text.outlineWidth = 0.2f;
      // Starts empty; Refresh writes the real text.
      text.text = string.Empty;
      return text;
    }

  }
}
