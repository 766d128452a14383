// Stand-in for SmartLocalization's LanguageManager (localized texts): reads the language file
// Resources/Localization/Language.<code>.json, a JSON object of key -> text, English by default.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace SmartLocalization
{
    public class LanguageManager
    {
        private static LanguageManager instance;

        public static LanguageManager Instance
        {
            get { return instance ?? (instance = new LanguageManager("en")); }
        }

        private readonly Dictionary<string, string> texts = new Dictionary<string, string>();

        private LanguageManager(string languageCode)
        {
            TextAsset file = Resources.Load<TextAsset>("Localization/Language." + languageCode);
            if (file != null) texts = JsonSerializer.Deserialize<Dictionary<string, string>>(file.text);
            else Debug.LogError("[LanguageManager] No language file for " + languageCode);
        }

        /// <summary>The text of key in the current language, or null for an unknown key.</summary>
        public string GetTextValue(string key)
        {
            return key != null && texts.TryGetValue(key, out string text) ? text : null;
        }
    }
}
