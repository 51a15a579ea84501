/*
 * Keeps per-language maps from normalized words to frequency ranks, where a lower rank means more
 * frequent, plus the best-ranked spelling for each key. Frequency lists and known-word sets both
 * go through Insert, which keeps the lowest rank seen for a key. Rank and Nearest normalize their
 * input before looking it up, and Nearest returns the stored spelling rather than the key.
 */
namespace Harf.Core;

/// <summary>
/// Frequency ranks of Arabic and English words.
/// </summary>
public sealed class WordFrequency
{
    /// <summary>
    /// Letters tried for substitutions and insertions in Nearest; the English set includes the
    /// apostrophe.
    /// </summary>
    internal static readonly string[] ArabicAlphabet = Text.Graphemes("ابتثجحخدذرزسشصضطظعغفقكلمنهويءؤئ");
    internal static readonly string[] EnglishAlphabet = Text.Graphemes("abcdefghijklmnopqrstuvwxyz'");

    private readonly Dictionary<string, int> arabicRanks = new();
    private readonly Dictionary<string, int> englishRanks = new();
    /// <summary>
    /// Maps a normalized key to the spelling that gave it its best rank, so Nearest can return that
    /// spelling.
    /// </summary>
    private readonly Dictionary<string, string> surfaces = new();

    /// <summary>Loads a frequency list, one word per line, most frequent first; anything after a space is ignored.</summary>
    public void LoadFrequencyList(string text, Language language)
    {
        // Rank counts only accepted lines, so the empty pieces between \r and \n of a CRLF ending
        // leave no gap: "the 100\nof 90" gives the=1, of=2.
        int rank = 0;
        foreach (string line in text.Split('\n', '\r'))
        {
            if (line.Length == 0) continue;
            string[] parts = line.Split(' ');
            // A line that starts with a space has an empty first part and is skipped without
            // taking a rank.
            if (parts[0].Length == 0) continue;

            rank++;
            Insert(parts[0], rank, language);
        }
    }

    /// <summary>
    /// Adds known words at the given rank; a word already present keeps its better rank.
    /// </summary>
    public void AddKnownWords(IEnumerable<string> words, int rank, Language language)
    {
        foreach (string w in words)
            Insert(w, rank, language);
    }

    public int? Rank(string word, Language language) =>
        (language == Language.Arabic ? arabicRanks : englishRanks).TryGetValue(Normalize(word, language), out int r) ? r : null;

    public bool IsEmpty => arabicRanks.Count == 0 && englishRanks.Count == 0;

    /// <summary>
    /// The most frequent known word within one edit (deletion, transposition,
    /// substitution or insertion) whose rank is at most maxRank.
    /// </summary>
    public (string Word, int Rank)? Nearest(string word, Language language, int maxRank)
    {
        string[] source = Text.Graphemes(Normalize(word, language));
        if (source.Length < 3) return null; // Word shorter than 3 is not fixed
        string[] alphabet = language == Language.Arabic ? ArabicAlphabet : EnglishAlphabet;
        var ranks = language == Language.Arabic ? arabicRanks : englishRanks;

        // The strict < in Consider keeps the first candidate found when ranks tie.
        string? bestKey = null;
        int bestRank = int.MaxValue;
        void Consider(List<string> chars)
        {
            string key = string.Concat(chars);
            if (ranks.TryGetValue(key, out int r) && r <= maxRank && r < bestRank)
            { bestKey = key; bestRank = r; }
        }

        for (int i = 0; i < source.Length; i++)
        {
            var deleted = new List<string>(source);
            deleted.RemoveAt(i);
            Consider(deleted);

            if (i + 1 < source.Length)
            {
                // Swapping adjacent graphemes turns "teh" into "the", which wins if "the" is known
                // at a rank no greater than maxRank.
                var swapped = new List<string>(source) { [i] = source[i + 1], [i + 1] = source[i] };
                Consider(swapped);
            }

            foreach (string letter in alphabet)
                if (letter != source[i]) Consider(new List<string>(source) { [i] = letter });
        }

        // Positions run to source.Length inclusive so a letter can also be appended at the end.
        for (int position = 0; position <= source.Length; position++)
            foreach (string letter in alphabet)
            {
                var withLetter = new List<string>(source);
                withLetter.Insert(position, letter);
                Consider(withLetter);
            }

        return bestKey is null ? null : (surfaces.TryGetValue(bestKey, out string? surface) ? surface : bestKey, bestRank);
    }

    private void Insert(string word, int rank, Language language)
    {
        string key = Normalize(word, language);
        // On an equal rank the earlier spelling stays; Rank is read before the map below is
        // lowered, so it still returns the old rank.
        if (!surfaces.ContainsKey(key) || rank < Rank(word, language).GetValueOrDefault(int.MaxValue))
            surfaces[key] = word;

        var ranks = language == Language.Arabic ? arabicRanks : englishRanks;
        ranks[key] = Math.Min(ranks.TryGetValue(key, out int existing) ? existing : int.MaxValue, rank);
    }

    public static string Normalize(string word, Language language) =>
        language == Language.Arabic ? CommonWords.NormalizeArabic(word) : word.ToLowerInvariant();
}
