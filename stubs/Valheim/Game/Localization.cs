// Stand-in for the game's Localization: the word table of the chosen language (English here);
// Localize replaces each $token in a text by its word, and AddWord adds to the table.
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class Localization
{
    private static Localization m_instance;
    private static readonly Regex s_token = new Regex(@"\$[A-Za-z0-9_]+");

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();
    private string m_language = "English";

    public static Localization instance { get { return m_instance; } }

    public static void Initialize()
    {
        if (m_instance == null) m_instance = new Localization();
    }

    public string GetSelectedLanguage() { return m_language; }

    public List<string> GetLanguages() { return new List<string> { "English" }; }

    public void SetupLanguage(string language) { m_language = language; }

    public void AddWord(string key, string text) { m_translations[key] = text; }

    public bool TryTranslate(string word, out string translated)
    {
        return m_translations.TryGetValue(word.StartsWith("$") ? word.Substring(1) : word, out translated);
    }

    // A word without a translation comes back in brackets, as the game shows it.
    public string Translate(string word)
    {
        string translated;
        return TryTranslate(word, out translated) ? translated : "[" + word + "]";
    }

    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text)) return text ?? "";
        return s_token.Replace(text, m => Translate(m.Value.Substring(1)));
    }

    // Puts the given words in place of $1, $2... and then localizes the whole text.
    public string Localize(string text, params string[] words)
    {
        for (int i = 0; i < words.Length; i++) text = text.Replace("$" + (i + 1), words[i]);
        return Localize(text);
    }
}
