using System;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;

namespace FastBuy
{
    /// <summary>The mod's own texts in the game's language; other languages fall back to English.</summary>
    public static class Strings
    {
        static readonly Dictionary<string, Dictionary<string, string>> Texts = new Dictionary<string, Dictionary<string, string>>
        {
            { "en", new Dictionary<string, string> { { "BulkRow", "Buy in Bulk" } } },
            { "de", new Dictionary<string, string> { { "BulkRow", "Mehrere kaufen" } } },
        };

        /// <summary>Raised when the game's language changes.</summary>
        public static event Action LanguageChanged;

        static Strings()
        {
            LocalizationSettings.SelectedLocaleChanged += locale => LanguageChanged?.Invoke();
        }

        public static string Get(string key)
        {
            return Texts.TryGetValue(LocalizationSettings.SelectedLocale, out var texts) && texts.TryGetValue(key, out var text)
                ? text : Texts["en"][key];
        }
    }
}
