// Stand-in for the modding API's localisation: texts kept per key and language.
using System.Collections.Generic;
using Eremite.Model;
using UnityEngine;

namespace ATS_API.Localization
{
    public static partial class LocalizationManager
    {
        private static readonly Dictionary<string, Dictionary<SystemLanguage, string>> texts = new();
        private static readonly Dictionary<string, LocaText> locaTexts = new();

        private static SystemLanguage language = SystemLanguage.English;

        // The game's language; a key without a text in it shows its English text.
        public static SystemLanguage Language
        {
            get => language;
            set
            {
                language = value;
                foreach (var pair in locaTexts) pair.Value.Text = GetText(pair.Key);
            }
        }

        public static LocaText ToLocaText(string guid, string key, string name, string text, SystemLanguage language = SystemLanguage.English) =>
            AddText(guid + "_" + key + "_" + name, text, language);

        public static LocaText AddText(string key, string text, SystemLanguage language)
        {
            if (!texts.TryGetValue(key, out var byLanguage)) texts[key] = byLanguage = new Dictionary<SystemLanguage, string>();
            byLanguage[language] = text;
            if (!locaTexts.TryGetValue(key, out var locaText)) locaTexts[key] = locaText = new LocaText { key = key };
            locaText.Text = GetText(key);
            return locaText;
        }

        public static string GetText(string key) =>
            texts[key].TryGetValue(Language, out var text) ? text : texts[key].GetValueOrDefault(SystemLanguage.English);
    }
}
