// Stand-in for Jotunn, the mod's hard dependency: its network-compatibility attribute, the
// ConfigurationManager's attributes, and its localization manager, which hands the selected
// language's words (English where that lacks one) to the game's Localization.
using System;
using System.Collections.Generic;

public class ConfigurationManagerAttributes
{
    public bool? IsAdminOnly;
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, ClientMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        /// <summary>
        /// Both arguments are ignored in this stub, unlike Jotunn, which keeps them for its version
        /// check between client and server.
        /// </summary>
        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion) { }
    }
}

namespace Jotunn.Entities
{
    public class CustomLocalization
    {
        internal readonly Dictionary<string, Dictionary<string, string>> Languages = new Dictionary<string, Dictionary<string, string>>();

        public void AddTranslation(string language, Dictionary<string, string> translations)
        {
            if (!Languages.TryGetValue(language, out var words)) Languages[language] = words = new Dictionary<string, string>();
            foreach (var pair in translations) words[pair.Key] = pair.Value;
            Managers.LocalizationManager.Instance.Hand();
        }
    }
}

namespace Jotunn.Managers
{
    using Jotunn.Entities;

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();
        readonly List<CustomLocalization> _localizations = new List<CustomLocalization>();

        LocalizationManager() => Localization.OnLanguageChange += Hand;

        public CustomLocalization GetLocalization()
        {
            var made = new CustomLocalization();
            _localizations.Add(made);
            return made;
        }

        internal void Hand()
        {
            var selected = Localization.instance.GetSelectedLanguage();
            foreach (var localization in _localizations)
                foreach (var language in new[] { "English", selected })
                    if (localization.Languages.TryGetValue(language, out var words))
                        foreach (var pair in words) Localization.instance.AddWord(pair.Key, pair.Value);
        }
    }
}
