// Stand-in for the game's localization: words per language; "$word" tokens are replaced by the
// current language's words, unknown ones shown as "[word]".
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    static Localization s_instance;
    public static Localization instance => s_instance ??= new Localization();

    readonly Dictionary<string, Dictionary<string, string>> m_words = new Dictionary<string, Dictionary<string, string>>();
    string m_language = "English";

    /// <summary>
    /// Only switches the lookup table; the game's SetLanguage also loads that language's
    /// translations.
    /// </summary>
    public void SetLanguage(string language) => m_language = language;

    public void AddWord(string key, string value) => AddWord(key, value, m_language);
    public void AddWord(string key, string value, string language)
    {
        if (!m_words.TryGetValue(language, out var words)) m_words[language] = words = new Dictionary<string, string>();
        words[key.TrimStart('$')] = value;
    }

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? "";
        return Regex.Replace(text, @"\$[A-Za-z0-9_]+", m =>
        {
            var key = m.Value.Substring(1);
            if (m_words.TryGetValue(m_language, out var words) && words.TryGetValue(key, out var word)) return word;
            if (m_words.TryGetValue("English", out var english) && english.TryGetValue(key, out word)) return word;
            return "[" + key + "]";
        });
    }
}
