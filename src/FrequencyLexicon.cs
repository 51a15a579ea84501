/*
 * Holds one normalized word set per language and answers two questions: whether a word is in the
 * list, and whether a single edit turns it into a listed word. Both the list entries and the
 * queried words pass through WordFrequency.Normalize, so they compare in the same form.
 */
namespace Harf.Core;

/// <summary>
/// Arabic and English lexicon from word lists — the portable stand-in for a
/// platform spell checker. Suggestions are verified real words.
/// </summary>
public sealed class FrequencyLexicon : ILexicon
{
    private readonly HashSet<string> arabic = new(), english = new();

    public FrequencyLexicon(string arabicText, string englishText)
    {
        // Splitting on both \n and \r leaves empty entries for CRLF line endings, and those are
        // skipped.
        foreach (string w in arabicText.Split('\n', '\r'))
            if (w.Length > 0) arabic.Add(WordFrequency.Normalize(w, Language.Arabic));
        foreach (string w in englishText.Split('\n', '\r'))
            if (w.Length > 0) english.Add(WordFrequency.Normalize(w, Language.English));
    }

    public bool IsValid(string word, Language language) =>
        Words(language).Contains(WordFrequency.Normalize(word, language));

    public bool HasSuggestions(string word, Language language)
    {
        string[] graphemes = Text.Graphemes(WordFrequency.Normalize(word, language));
        // Words of fewer than two graphemes never report suggestions.
        if (graphemes.Length < 2) return false;
        var set = Words(language);
        // Candidates must still have at least two graphemes, so deleting from a two-grapheme word
        // never counts.
        bool Known(List<string> chars) => chars.Count >= 2 && set.Contains(string.Concat(chars));
        string[] alphabet = language == Language.Arabic ? WordFrequency.ArabicAlphabet : WordFrequency.EnglishAlphabet;
        for (int i = 0; i < graphemes.Length; i++)
        {
            var deleted = new List<string>(graphemes); deleted.RemoveAt(i);
            if (Known(deleted)) return true;
            // Swapping equal neighbours would reproduce the word, so it is skipped; the
            // substitution below skips the current grapheme for the same reason.
            if (i + 1 < graphemes.Length && graphemes[i] != graphemes[i + 1])
            {
                var transposed = new List<string>(graphemes);
                (transposed[i], transposed[i + 1]) = (transposed[i + 1], transposed[i]);
                if (Known(transposed)) return true;
            }
            foreach (string ch in alphabet)
            {
                if (ch == graphemes[i]) continue;
                var substituted = new List<string>(graphemes); substituted[i] = ch;
                if (Known(substituted)) return true;
            }
        }
        // Insertions cover graphemes.Length + 1 positions so a letter can be added at either end,
        // e.g. "helo" reaches "hello" by inserting l.
        for (int i = 0; i <= graphemes.Length; i++)
            foreach (string ch in alphabet)
            {
                var inserted = new List<string>(graphemes); inserted.Insert(i, ch);
                if (Known(inserted)) return true;
            }
        return false;
    }

    private HashSet<string> Words(Language language) =>
        language == Language.Arabic ? arabic : english;
}
