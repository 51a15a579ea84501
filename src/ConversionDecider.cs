using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Harf.Core;

/// <summary>
/// Decides whether a near-match should really be converted: both words are
/// real words, so the engine combines what it knows (common-word sets,
/// frequency ranks, typo distance, the user's own history) into a verdict
/// instead of trusting any single signal. Each decision carries a reason so
/// app traces can explain themselves.
/// </summary>
public sealed class ConversionDecider
{
    public ILexicon Lexicon { get; set; }
    public WordFrequency Frequency { get; set; }
    public UserModel User { get; set; }

    /// <summary>
    /// Optional statistical signals — character-language-model plausibility
    /// and per-user context. With a Classifier the learned verdict decides;
    /// without one the rule-based path does.
    /// </summary>
    public LanguageModels? Models { get; set; }

    public ConversionClassifier? Classifier { get; set; }

    public ConversionDecider(
        ILexicon lexicon,
        WordFrequency? frequency = null,
        UserModel? user = null,
        LanguageModels? models = null,
        ConversionClassifier? classifier = null)
    {
        Lexicon = lexicon;
        Frequency = frequency ?? new WordFrequency();
        User = user ?? new UserModel();
        Models = models;
        Classifier = classifier;
    }

    public sealed record Decision(bool Convert, string Reason)
    {
        // Set when the candidate is itself a typo of a known word: the
        // corrected spelling to emit instead.
        public string? Replacement { get; init; }
    }

    // A candidate is only corrected to a nearby known word when the
    // character model finds its own spelling implausible.
    private const double TypoFixMaxPlausibility = -3.0;

    public Decision Decide(string typed, Language from, string candidate, Language to, Language? context = null)
    {
        Decision Keep(string reason) => new(false, reason);
        Decision ConvertIt(string reason) => new(true, reason);

        if (User.NeverConvert.Contains(typed))
            return Keep("user undid this before");

        var typedCore = Core(typed);
        var candidateCore = Core(candidate);

        if (Text.Length(candidateCore) < 2 || !IsPure(candidateCore, to))
            return Keep($"candidate is not a {to} word shape");
        if (User.AlwaysConvert.Contains(typed) &&
            !(CommonWords.Contains(typedCore, from) && context == to))
            return ConvertIt("user taught this one");

        var current = Tier(typedCore, from);
        var other = Tier(candidateCore, to);

        if (current == 4) return Keep("typed word is yours");
        if (other == 4 && current <= 1) return ConvertIt("candidate is one of your words");

        // Typo tolerance: an unknown typed word close to a frequent word may
        // just be a typo of it rather than a wrong-layout word.
        if (current == 0 && Text.Length(typedCore) >= 3)
        {
            var fix = Frequency.Nearest(typedCore, from, 30000);
            if (fix != null)
            {
                if (other == 0)
                    return Keep($"both readings look like typos (typed is near {fix.Value.Word})");
                // Strong-prior guard: a short candidate loses to a typed word
                // that is near a top-1000 word far more frequent than it.
                var otherRank = Rank(candidateCore, to) ?? int.MaxValue;
                if (fix.Value.Rank <= 1_000 && Text.Length(candidateCore) <= 4 &&
                    fix.Value.Rank * 5L < otherRank)
                    return Keep($"typed looks like a typo of {fix.Value.Word}");
            }
        }

        // Statistical signals: the classifier scores the feature vector;
        // below its threshold, an assist threshold may still convert when
        // the rules agree.
        if (Models != null && Classifier != null)
        {
            var features = ConversionFeatures.Compute(
                typed, from, candidate, to, context, this, Models);
            var probability = Classifier.Probability(features);
            var summary = string.Format(
                CultureInfo.InvariantCulture,
                "p={0:F3} lm {1:F2}->{2:F2} tiers {3}->{4}",
                probability,
                features[7] * 4.0,
                features[8] * 4.0,
                current,
                other);
            Decision verdict;
            if (probability >= Classifier.Threshold)
                verdict = ConvertIt(summary);
            else if (
                Classifier.Network == null &&
                Classifier.AssistThreshold is { } assist &&
                probability >= assist &&
                RuleDecision(typedCore, candidateCore, from, to, current, other, context).Convert)
                verdict = ConvertIt(summary + ", rules agree");
            else
                return Keep(summary);
            return verdict with { Replacement = TypoFix(candidate, candidateCore, to, other) };
        }

        return RuleDecision(typedCore, candidateCore, from, to, current, other, context);
    }

    // The candidate with its core replaced by the nearest frequent word, or
    // null when no correction applies.
    private string? TypoFix(string candidate, string core, Language language, int tier)
    {
        if (tier != 0 || Text.Length(core) < 4 ||
            (Models != null && Models.Plausibility(core, language) >= TypoFixMaxPlausibility))
            return null;
        var near = Frequency.Nearest(core, language, 30000);
        if (near == null) return null;
        // A one-letter Arabic prefix (و ب ف ل ك) followed by the found word
        // is a prefixed form of it, not a typo.
        if (language == Language.Arabic && core.Length > 0 &&
            "وبفلك".Contains(core[0]) &&
            CommonWords.NormalizeArabic(core[1..]) ==
                CommonWords.NormalizeArabic(near.Value.Word))
            return null;
        var repl = near.Value.Word;
        // An English word typed with a capital keeps it.
        if (language == Language.English && core.Length > 0 && char.IsUpper(core[0]))
            repl = char.ToUpperInvariant(repl[0]) + repl[1..];
        var at = candidate.IndexOf(core, StringComparison.Ordinal);
        if (at < 0) return null;
        return candidate[..at] + repl + candidate[(at + core.Length)..];
    }

    // The rule stack used without a classifier: tie-breaks and common-word
    // overrides from the lexicon, frequency ranks and the user's history.
    public Decision RuleDecision(
        string typedCore, string candidateCore, Language from, Language to,
        int current, int other, Language? context)
    {
        Decision Keep(string reason) => new(false, reason);
        Decision ConvertIt(string reason) => new(true, reason);

        var candidateLength = Text.Length(candidateCore);
        var tiers = $"tiers {current}->{other}";

        // The typed word is a real word but the candidate is common and far
        // more frequent.
        if (current == 2 && other >= 3 && context != from &&
            Rank(typedCore, from) is {} typedRank &&
            Rank(candidateCore, to) is {} candidateRank &&
            candidateRank * 20L <= typedRank)
            return ConvertIt($"much more common ({candidateRank} vs {typedRank})");

        if (current >= 2) return Keep($"typed word is known ({tiers})");
        if (other == 0) return Keep($"candidate unknown ({tiers})");

        if (context == from && candidateLength <= 3 && other < 4)
            return Keep($"context is {from}, short ({tiers})");
        if (current == 1)
            return other >= 3 ? ConvertIt(tiers) : Keep($"both plausible ({tiers})");

        var typedHasSuggestions = Lexicon.HasSuggestions(typedCore, from);

        // current == 0: the typed word is a typo.
        switch (other)
        {
            case 2:
                // Frequent-but-not-top candidate: a short one stays when the
                // typed word has suggestions of its own.
                if (candidateLength < 4 && typedHasSuggestions)
                    return Keep($"short, typed looks like a typo ({tiers})");
                return ConvertIt(tiers);
            case 3:
            case 4:
                return ConvertIt(tiers);
            default:
                // Candidate is known to the lexicon only.
                var minLength = (typedHasSuggestions, to == Language.Arabic) switch
                {
                    (true, true) => 5,
                    (true, false) => 4,
                    (false, true) => 4,
                    _ => 3,
                };
                if (candidateLength < minLength)
                    return Keep($"too short for lexicon-only ({tiers})");
                return ConvertIt(tiers);
        }
    }

    public bool ShouldConvert(string typed, Language from, string candidate, Language to, Language? context = null) =>
        Decide(typed, from, candidate, to, context).Convert;

    /// <summary>
    /// 4 = user's own word · 3 = common word or top frequency rank ·
    /// 2 = frequency list · 1 = lexicon only · 0 = not a word.
    /// </summary>
    public int Tier(string word, Language language)
    {
        if (Text.Length(word) < 2 || !IsPure(word, language)) return 0;
        if (User.UsageCount(word, language) >= UserModel.VocabularyThreshold) return 4;
        if (CommonWords.Contains(word, language)) return 3;
        if (Rank(word, language) is {} rank)
        {
            // Short tokens (≤3 letters) need a higher rank for each tier.
            var listed = Text.Length(word) <= 3
                ? (rank <= 1_000 ? 3 : rank <= 10_000 ? 2 : 0)
                : (rank <= 3_000 ? 3 : rank <= 50_000 ? 2 : 0);
            if (listed > 0) return listed;
        }
        return Lexicon.IsValid(word, language) != false ? 1 : 0;
    }

    /// <summary>Frequency rank (1 = most common), or null when unknown.</summary>
    public int? Rank(string word, Language language)
    {
        if (User.UsageCount(word, language) >= UserModel.VocabularyThreshold) return 1;
        if (CommonWords.Contains(word, language)) return 100;
        return Frequency.Rank(word, language);
    }

    /// <summary>
    /// Edge punctuation does not change what a word is:
    /// "الأمور:" is الأمور, "wich!" is wich. Interior characters stay.
    /// </summary>
    public static string Core(string word)
    {
        static bool IsEdge(string ch) => Text.Scalars(ch).All(s => !IsLetter(s) && !IsArabicMark(s));
        // Edges are trimmed a grapheme at a time, so marks go with their letter.
        var graphemes = Text.Graphemes(word);
        var start = 0;
        var end = graphemes.Length;
        while (start < end && IsEdge(graphemes[start])) start++;
        while (end > start && IsEdge(graphemes[end - 1])) end--;
        return string.Concat(graphemes[start..end]);
    }

    public static bool IsPure(string word, Language language) =>
        language != Language.English
            ? Text.Scalars(word).All(s => IsArabicLetter(s) || IsArabicMark(s))
            : Text.Scalars(word).All(s => IsLatinLetter(s) || s == '\'');

    // Predicates take Unicode scalar values, not UTF-16 units.
    public static bool IsLetter(int s) => IsLatinLetter(s) || IsArabicLetter(s);
    public static bool IsLatinLetter(int s) => s is (>= 'a' and <= 'z') or (>= 'A' and <= 'Z');
    public static bool IsArabicLetter(int s) =>
        s is (>= 0x0621 and <= 0x063A) or (>= 0x0641 and <= 0x064A) or 0x067E or 0x0686 or 0x06A4 or 0x06AF;
    public static bool IsArabicMark(int s) => s is 0x0640 or (>= 0x064B and <= 0x0652);
}
