using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.SimpleLocalization
{
    /// <summary>
    /// The current language and each key's text in every language, read from Resources/Localization.csv: a header of
    /// "Key" and the language names, then one line a key.
    /// </summary>
    public static class LocalizationManager
    {
        /// <summary>
        /// Raised each time Language is set.
        /// </summary>
        public static event Action LocalizationChanged = () => { };

        private static readonly Dictionary<string, Dictionary<string, string>> Dictionary = new Dictionary<string, Dictionary<string, string>>();
        private static string _language = "English";

        public static string Language
        {
            get { return _language; }
            set
            {
                _language = value;
                LocalizationChanged();
            }
        }

        public static string Localize(string localizationKey)
        {
            if (Dictionary.Count == 0)
            {
                Read();
            }

            return Dictionary[Language][localizationKey];
        }

        private static void Read()
        {
            var lines = Resources.Load<TextAsset>("Localization").text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            var languages = lines[0].Split(',');

            for (var i = 1; i < languages.Length; i++)
            {
                Dictionary[languages[i]] = new Dictionary<string, string>();
            }

            for (var j = 1; j < lines.Length; j++)
            {
                var columns = lines[j].Split(',');

                for (var i = 1; i < languages.Length; i++)
                {
                    Dictionary[languages[i]][columns[0]] = columns[i];
                }
            }
        }
    }
}
