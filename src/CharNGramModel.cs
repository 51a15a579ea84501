using System.Globalization;

namespace Harf.Core;

/// <summary>
/// A character-level Markov chain over the graphemes of a language's corpus.
/// Counts are keyed by the preceding grapheme history, and scoring a word asks
/// how likely the language finds each grapheme given the ones before it.
/// </summary>
public sealed class CharNGramModel
{
    public const int Order = 4;  // trigram + this character

    // Word-boundary markers placed around every scored word.
    private const string Start = "^";
    private const string End = "$";

    private readonly Dictionary<string, double> counts = [];

    /// <summary>
    /// Each history's total occurrences (n-gram counts sum to this) and number
    /// of distinct continuations -- the inputs to Witten-Bell smoothing, which
    /// blends toward shorter histories when a longer one is too thin to trust.
    /// </summary>
    private readonly Dictionary<string, double> historyTotals = [];
    private readonly Dictionary<string, double> historyTypes = [];
    private double alphabetSize = 1;

    public CharNGramModel(string serialized)
    {
        foreach (var line in serialized.Split('\n'))
        {
            var tab = line.IndexOf('\t');
            if (tab >= 0 && double.TryParse(line.AsSpan(tab + 1), NumberStyles.Float, CultureInfo.InvariantCulture, out var count))
                counts[line[..tab]] = count;
        }

        var alphabet = new HashSet<string>();
        foreach (var (gram, count) in counts)
        {
            var parts = Text.Graphemes(gram);
            var history = string.Concat(parts[..^1]);
            historyTotals[history] = historyTotals.GetValueOrDefault(history) + count;
            historyTypes[history] = historyTypes.GetValueOrDefault(history) + 1;
            if (parts.Length == 1) alphabet.Add(parts[0]);
        }
        alphabetSize = Math.Max(alphabet.Count, 1);
    }

    public int Size => counts.Count;

    /// <summary>
    /// Average log-probability per grapheme: the quantity that doesn't grow
    /// with word length, which is what lets one threshold serve words of any
    /// size. Summing logs keeps a long word's joint probability from underflowing.
    /// </summary>
    public double AverageLogProbability(string word)
    {
        var chars = new List<string> { Start };
        chars.AddRange(Text.Graphemes(word));
        chars.Add(End);
        var total = 0.0;
        for (var i = 1; i < chars.Count; i++)
        {
            var from = Math.Max(0, i - (Order - 1));
            total += Math.Log(Probability(chars[i], chars, from, i));
        }
        return total / (chars.Count - 1);
    }

    // Witten-Bell interpolation: back off to progressively shorter histories,
    // weighting each by how thoroughly the longer one was observed.
    private double Probability(string ch, List<string> chars, int from, int to)
    {
        var shorter = from >= to ? 1 / (alphabetSize + 1) : Probability(ch, chars, from + 1, to);
        var history = string.Concat(chars.GetRange(from, to - from));
        if (!historyTotals.TryGetValue(history, out var total) || total <= 0
            || !historyTypes.TryGetValue(history, out var types)) return shorter;
        return (counts.GetValueOrDefault(history + ch) + types * shorter) / (total + types);
    }

    /// <summary>
    /// The form a word is scored in: its core, Arabic-normalized or lowercased
    /// for English; null when the core is empty or not purely in the language.
    /// </summary>
    public static string? Normalize(string word, Language language)
    {
        var core = ConversionDecider.Core(word);
        if (core.Length == 0 || !ConversionDecider.IsPure(core, language)) return null;
        return language == Language.Arabic ? CommonWords.NormalizeArabic(core) : core.ToLowerInvariant();
    }
}

/// <summary>The pair of n-gram models, one per language.</summary>
public sealed class LanguageModels
{
    public CharNGramModel Arabic { get; }
    public CharNGramModel English { get; }

    public LanguageModels(CharNGramModel arabic, CharNGramModel english)
    {
        Arabic = arabic;
        English = english;
    }

    /// <summary>
    /// How well the language's own character n-grams fit a word, as average
    /// log-probability per grapheme, floored at -12.
    /// </summary>
    public double Plausibility(string word, Language language)
    {
        var text = CharNGramModel.Normalize(word, language);
        if (text == null) return -12;
        var model = language == Language.Arabic ? Arabic : English;
        return Math.Max(-12, model.AverageLogProbability(text));
    }
}
