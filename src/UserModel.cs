namespace Harf.Core;

/// <summary>
/// Per-machine persistent records: automatic vocabulary and explicit decisions.
/// </summary>
public sealed class UserModel
{
    /// <summary>How many times a word must be kept before it counts as a personal word.</summary>
    public const int VocabularyThreshold = 3;

    /// <summary>Maximum number of words kept per language vocabulary.</summary>
    private const int MaxVocabularySize = 20000;

    /// <summary>How many times the word was kept without a conversion.</summary>
    public int UsageCount(string word, Language language) =>
        Vocabulary(language).GetValueOrDefault(WordFrequency.Normalize(word, language));

    /// <summary>Records that a word was kept as typed.</summary>
    public void RecordKept(string word, Language language)
    {
        string w = WordFrequency.Normalize(word, language);
        if (Text.Length(w) < 2) return;

        var vocab = Vocabulary(language);
        vocab[w] = vocab.GetValueOrDefault(w) + 1;

        if (vocab.Count > MaxVocabularySize)
        {
            // Keep only the most used words.
            var top = vocab.OrderByDescending(p => p.Value).Take(MaxVocabularySize * 9 / 10).ToList();
            vocab.Clear();
            foreach (var (k, v) in top) vocab[k] = v;
        }
    }

    /// <summary>Learns that the typed word should be converted.</summary>
    public void LearnShouldConvert(string typed, Language language)
    {
        NeverConvert.Remove(typed);
        AlwaysConvert.Add(typed);

        // The typed form is no longer counted as a kept word.
        Vocabulary(language).Remove(WordFrequency.Normalize(ConversionDecider.Core(typed), language));
    }

    /// <summary>Learns that the typed word should not be converted.</summary>
    public void LearnShouldNotConvert(string typed)
    {
        AlwaysConvert.Remove(typed);
        NeverConvert.Add(typed);
    }

    /// <summary>Forgets any explicit decision about the word.</summary>
    public void Forget(string typed)
    {
        AlwaysConvert.Remove(typed);
        NeverConvert.Remove(typed);
    }

    public int PersonalWordCount => ArabicVocabulary.Values.Count(v => v >= VocabularyThreshold) +
                                    EnglishVocabulary.Values.Count(v => v >= VocabularyThreshold);

    /// <summary>Words that are always converted.</summary>
    public HashSet<string> AlwaysConvert { get; set; } = [];
    /// <summary>Words that are never converted.</summary>
    public HashSet<string> NeverConvert { get; set; } = [];

    /// <summary>Arabic words kept, with their counts.</summary>
    public Dictionary<string, int> ArabicVocabulary { get; set; } = [];
    /// <summary>English words kept, with their counts.</summary>
    public Dictionary<string, int> EnglishVocabulary { get; set; } = [];

    private Dictionary<string, int> Vocabulary(Language language) =>
        language == Language.Arabic ? ArabicVocabulary : EnglishVocabulary;
}
