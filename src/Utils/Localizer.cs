/*
 * Fills in %KEY% tokens in text from a JSON dictionary that is read from the Localization resource
 * the first time a non-empty text is converted.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Replaces each %KEY% in a text with its entry in Resources/Localization; an unknown key
    /// stays as written.
    /// </summary>
    public class Localizer : BehaviourSingleton<Localizer>
    {
        /// <summary>
        /// Group 1 holds the key without its percent signs, so "%LEVEL% " looks up LEVEL.
        /// </summary>
        private static readonly Regex ms_keyPattern = new Regex("%([A-Za-z0-9_]+)%");

        private Dictionary<string, string> m_texts;

        public string Convert(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            if (m_texts == null)
            {
                m_texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(Resources.Load<TextAsset>("Localization").text);
            }
            return ms_keyPattern.Replace(text, match =>
            {
                string value;
                // An unknown key keeps the whole token, percent signs included.
                return m_texts.TryGetValue(match.Groups[1].Value, out value) ? value : match.Value;
            });
        }
    }
}
