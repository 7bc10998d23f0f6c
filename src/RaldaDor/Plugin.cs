/*
 * Sets the mod up when the game loads it. It keeps itself in a static field for config access,
 * starts logging, binds every setting, registers texts, then applies all Harmony patches in its
 * assembly. Each frame it runs the taming, knockout and catch-up ticks, and when destroyed it
 * removes its patches. Any changed setting marks taming dirty and refreshes spawns for that
 * setting's section.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using Jotunn.Utils;

namespace RaldaDor
{
    /// <summary>
    /// Jotunn requires clients to have this mod as well, with a matching version down to the minor
    /// number.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    [BepInDependency("com.jotunn.jotunn", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(CaltabexValheimGuid, BepInDependency.DependencyFlags.SoftDependency)]
    [NetworkCompatibility(CompatibilityLevel.ClientMustHaveMod, VersionStrictness.Minor)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "zenderen.valheim.raldador";
        public const string Name = "RaldaDor";
        public const string Version = "0.1.5";

        const string CaltabexValheimGuid = "zenderen.valheim.betrvalheim";

        Harmony _harmony;

        // Lets the static SettingTexts reach the mod's config.
        static Plugin _instance;

        // The texts of this mod's settings in the given language. Empty before the plugin has loaded.
        public static IDictionary<string, string> SettingTexts(string language)
        {
            if (_instance == null) return new Dictionary<string, string>();
            return RaldaDor.SettingTexts.For(_instance.Config, language);
        }

        void Awake()
        {
            _instance = this;
            Log.Init(Logger);
            Settings.Bind(Config);
            // This handler is subscribed after the one Settings.Bind adds, so Settings.Version has
            // already counted the change when taming and spawns react to it.
            Config.SettingChanged += (_, e) => {
                Taming.MarkDirty();
                Spawns.Refresh(e.ChangedSetting.Definition.Section);
            };
            Texts.Register();

            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(Plugin).Assembly);
            Log.Info($"{Name} {Version} loaded.");
        }

        void Update()
        {
            Taming.Tick();
            Knockout.Tick();
            CatchUp.Tick();
        }
        void OnDestroy() { _harmony?.UnpatchSelf(); }
    }
}
