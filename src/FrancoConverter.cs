/*
 * Turns Franco text (Latin letters plus digits standing for Arabic sounds) into Arabic script.
 * Convert splits a line into tokens of ASCII letters and Franco symbols. It folds a standalone
 * el/il/al into an ال prefix on the following word, maps a few punctuation marks, and hands each
 * token to ConvertWord. ConvertWord returns fixed spellings directly. Otherwise it runs a beam
 * search over the Rules table, extending partial Arabic strings left to right and keeping the best
 * 64 by Score at each step. Candidates that consume the whole word are rescored with user usage,
 * word frequency and a repeat penalty, and the top one is returned.
 */
using System.Text;

namespace Harf.Core;

/// <summary>
/// The Franco converter: the shared Arabic engine used for arabizi input.
/// Templatic slot filling with bounded beam search — enumerate Arabic
/// consonantal skeletons for the Latin consonants, fill the vowel slots with
/// the remaining letters, score with the language model.
/// </summary>
public sealed class FrancoConverter
{
    /// <summary>
    /// Optional; when null, Score counts model plausibility as 0, so beam ranking then rests on the
    /// ordinal tiebreak alone.
    /// </summary>
    public LanguageModels? Models { get; set; }
    /// <summary>
    /// Optional; when null, no frequency bonus is added in final scoring.
    /// </summary>
    public WordFrequency? Frequency { get; set; }
    public UserModel User { get; set; }

    public FrancoConverter(LanguageModels? models, WordFrequency? frequency, UserModel? user = null)
    {
        Models = models;
        Frequency = frequency;
        // User is never null after construction, which Score relies on since it calls User without
        // a null check.
        User = user ?? new UserModel();
    }

    /// <summary>Whether a word looks like transliterated Arabic (Franco digits).</summary>
    public static bool LooksLikeFranco(string word) =>
        word.Any(c => "235679".Contains(c)) || word.Contains("3'") || word.Contains("7'");

    /// <summary>Convert a whole line of Franco text to Arabic.</summary>
    public string Convert(string text)
    {
        var result = new StringBuilder();
        var token = new StringBuilder();
        // Set when the last token was a standalone article, so the next word receives it as an ال
        // prefix instead of it being emitted on its own.
        bool pendingArticle = false;

        void Flush()
        {
            if (token.Length == 0) return;
            string word = token.ToString();
            // Article words are held back rather than converted, so "el bet" comes out as one
            // Arabic word starting with ال.
            if (word.ToLowerInvariant() is "el" or "il" or "al")
            {
                pendingArticle = true;
            }
            else
            {
                string converted = ConvertWord(word);
                // An ال already produced by the conversion is dropped before prefixing, so the
                // article is never doubled.
                if (pendingArticle)
                    converted = "ال" + (converted.StartsWith("ال", StringComparison.Ordinal) ? converted[2..] : converted);
                pendingArticle = false;
                result.Append(converted);
            }
            token.Clear();
        }

        foreach (string grapheme in Text.Graphemes(text))
        {
            char c = grapheme[0];
            // Only single-code-unit ASCII letters, the Franco digits 2 3 5 6 7 8 9 and the
            // apostrophe join a token; any other grapheme, including a multi-unit one, ends the
            // current word.
            if (grapheme.Length == 1 && (char.IsAsciiLetter(c) || "2356789'".Contains(c)))
            {
                token.Append(c);
                continue;
            }
            Flush();
            // Spaces right after a pending article are swallowed so it attaches to the next word;
            // with several spaces, all are skipped.
            if (pendingArticle && grapheme == " ")
                continue;
            // Any other separator means the article has no word to attach to, so it is written
            // alone before the separator.
            if (pendingArticle)
            {
                result.Append("ال");
                pendingArticle = false;
            }
            // Only question mark, comma and semicolon are mapped to Arabic forms; every other
            // separator passes through unchanged.
            result.Append(grapheme.Length == 1 && Punctuation.TryGetValue(c, out char arabic)
                ? arabic.ToString()
                : grapheme);
        }
        Flush();
        // A line ending in an article still emits it.
        if (pendingArticle)
            result.Append("ال");
        return result.ToString();
    }

    /// <summary>Convert one Franco word to its single best Arabic form.</summary>
    public string ConvertWord(string word)
    {
        // Matching uses the lowercase form, but the unchanged-input fallbacks below return the
        // word with its original casing.
        string w = word.ToLowerInvariant();
        if (Fixed.TryGetValue(w, out string? mapped))
            return mapped;
        if (w.Length == 0 || !w.Any(char.IsLetterOrDigit))
            return word; // punctuation / emoji: unchanged
        if (w.All(char.IsDigit))
            return word; // pure digits (numbers, phone numbers): unchanged
        // Each Partial holds the Arabic built so far and how many Latin characters it has
        // consumed; the search starts from an empty string at position 0.
        const int beamWidth = 64;
        var beam = new List<Partial> { new("", 0) };
        var complete = new List<string>();
        // Every expansion advances Position by at least one, so each Partial eventually reaches
        // the end and moves to complete, and the loop stops once no Partial is left in the beam.
        while (beam.Count > 0)
        {
            var expanded = new List<Partial>();
            foreach (var (arabic, position) in beam)
            {
                if (position >= w.Length)
                {
                    complete.Add(arabic);
                    continue;
                }
                string rest = w[position..];

                // paragogic Latin endings (… e h)
                foreach (var (ending, values) in Endings)
                {
                    // A matching final ending adds finished candidates, such as ة or ى, alongside
                    // the normal rule expansion rather than instead of it; position > 0 keeps a
                    // whole word from being read as only an ending.
                    if (rest == ending && position > 0)
                        foreach (string value in values)
                            complete.Add(arabic + value);
                }

                bool matchedRule = false;
                // Rules lists every two-character pattern before the single ones, so the first
                // prefix match is also the longest, e.g. "sh" is taken before "s" is reached.
                foreach (var (pattern, values) in Rules)
                {
                    if (!rest.StartsWith(pattern, StringComparison.Ordinal))
                        continue;
                    matchedRule = true;
                    foreach (string value in values)
                    {
                        // A vowel letter written at word START is written with
                        // an alef carrier; a vowel pair ending in i keeps its ya.
                        string letters = value;
                        // Every value of the rule is replaced, so "a" yields ا twice and "o"
                        // yields او twice, and the dedup below collapses them; patterns starting
                        // with "ee" keep their plain ي.
                        if (position == 0 && "aeiou".Contains(pattern[0]) &&
                            !pattern.StartsWith("ee", StringComparison.Ordinal))
                            letters = pattern[0] is 'o' or 'u' ? "او" : pattern is "ai" or "ei" or "ii" ? "اي" : "ا";
                        expanded.Add(new Partial(arabic + letters, position + pattern.Length));
                    }
                    break; // longest matching rule only
                }
                // A character no rule covers, such as a lone apostrophe, is copied as it is.
                if (!matchedRule)
                    expanded.Add(new Partial(arabic + w[position], position + 1));
            }
            // rank by model score (ordinal final tiebreak: deterministic)
            var seen = new HashSet<string>();
            // Candidates are deduplicated on text plus position, ranked by model plausibility
            // alone (final: false), and cut to beamWidth; user and frequency bonuses only apply in
            // the final pick.
            beam = expanded
                .Where(p => seen.Add(p.Arabic + "|" + p.Position))
                .Select(p => (p, Score(p.Arabic, final: false)))
                .OrderByDescending(x => x.Item2)
                .ThenBy(x => x.Item1.Arabic, StringComparer.Ordinal)
                .Take(beamWidth)
                .Select(x => x.Item1)
                .ToList();
        }
        // Completions from different steps and from Endings can repeat, so they are made distinct
        // before final scoring.
        string? best = complete
            .Distinct()
            .Select(a => (a, Score(a, final: true)))
            .OrderByDescending(x => x.Item2)
            .ThenBy(x => x.Item1, StringComparer.Ordinal)
            .Select(x => x.Item1)
            .FirstOrDefault();
        // If nothing was produced, or the best candidate is empty, the word is returned as typed.
        return string.IsNullOrEmpty(best) ? word : best;
    }

    /// <summary>Language-model plausibility plus frequency/learning for a candidate.</summary>
    public double Score(string arabic, bool final)
    {
        // An empty candidate is pushed far below any real score.
        if (arabic.Length == 0)
            return -100.0;
        double score = Models?.Plausibility(arabic, Language.Arabic) ?? 0.0;
        if (final)
        {
            // A word the user has used at least VocabularyThreshold times gains a flat 8.
            if (User.UsageCount(arabic, Language.Arabic) >= UserModel.VocabularyThreshold)
                score += 8.0;
            // The frequency bonus is 4 plus up to 4 more for common words: rank 1 gives 8, rank
            // 100 gives 6, and rank 10000 or beyond gives 4.
            if (Frequency?.Rank(arabic, Language.Arabic) is int rank)
                score += 4.0 + Math.Max(0.0, 4.0 - Math.Log10(rank));
            // Repeated adjacent letters are penalized.
            string[] graphemes = Text.Graphemes(arabic);
            int repeats = 0;
            // Adjacent equal graphemes are counted pairwise, so "لل" costs 0.3 and "ااا" costs
            // 0.6.
            for (int i = 0; i + 1 < graphemes.Length; i++)
                if (graphemes[i] == graphemes[i + 1]) repeats++;
            score -= repeats * 0.3;
        }
        return score;
    }

    /// <summary>
    /// Beam state: the Arabic text so far and the index into the lowercased word where matching
    /// resumes.
    /// </summary>
    private readonly record struct Partial(string Arabic, int Position);

    // Romanization tables

    private static readonly Dictionary<string, string> Fixed = new()
    {
        ["eh"] = "ايه", ["eih"] = "ايه", ["ah"] = "اه", ["aywa"] = "ايوه",
        ["aiwa"] = "ايوه", ["la"] = "لا",
        ["la2"] = "لأ", ["la2a"] = "لأ", ["ana"] = "انا", ["enta"] = "انت",
        ["enty"] = "انتي", ["enti"] = "انتي", ["e7na"] = "احنا", ["ehna"] = "احنا",
        ["howa"] = "هو", ["heya"] = "هي", ["homa"] = "هما", ["ma3a"] = "مع",
        ["m3a"] = "مع", ["fe"] = "في", ["fi"] = "في", ["men"] = "من", ["mn"] = "من",
        ["3ala"] = "على", ["3la"] = "على", ["msh"] = "مش", ["mesh"] = "مش",
        ["mish"] = "مش", ["ezay"] = "ازاي", ["ezzay"] = "ازاي", ["ezayak"] = "ازيك",
        ["ezayek"] = "ازيك", ["yalla"] = "يلا", ["yala"] = "يلا", ["ahlan"] = "اهلا",
        ["ta3ala"] = "تعالى", ["ta3aly"] = "تعالي", ["mafeesh"] = "مفيش",
        ["mafish"] = "مفيش", ["delwa2ty"] = "دلوقتي", ["dlw2ty"] = "دلوقتي",
        ["dlwa2ty"] = "دلوقتي", ["keda"] = "كده", ["kda"] = "كده", ["leh"] = "ليه",
        ["feen"] = "فين", ["fein"] = "فين", ["emta"] = "امتى", ["masa2"] = "مساء",
        ["el7amdolelah"] = "الحمدلله", ["el7amdolillah"] = "الحمدلله",
        ["alhamdulillah"] = "الحمدلله", ["inshallah"] = "انشاءالله",
        ["inshalla"] = "انشاءالله", ["insha2allah"] = "انشاءالله",
        ["mashallah"] = "ماشاءالله", ["wallahi"] = "والله", ["wallah"] = "والله",
        ["etnein"] = "اتنين", ["etnen"] = "اتنين", ["talata"] = "تلاتة",
        ["5alas"] = "خلاص", ["khalas"] = "خلاص", ["5ales"] = "خالص",
        ["okay"] = "اوكي", ["shokran"] = "شكرا", ["merci"] = "ميرسي",
        ["tab"] = "طب", ["tayeb"] = "طيب", ["tayb"] = "طيب", ["ya3ni"] = "يعني",
        ["y3ni"] = "يعني", ["kaman"] = "كمان", ["bas"] = "بس", ["lessa"] = "لسه",
        ["lesa"] = "لسه", ["ba2a"] = "بقى", ["awy"] = "اوي", ["awi"] = "اوي",
        ["gedan"] = "جدا", ["enharda"] = "النهارده", ["naharda"] = "النهارده",
        ["2olt"] = "قلت", ["so2al"] = "سؤال", ["3omri"] = "عمري",
    };

    /// <summary>
    /// Consonant readings used to build the doubled-letter patterns; letters with two entries, such
    /// as t, s, d, h and z, offer both the plain and the emphatic Arabic letter.
    /// </summary>
    private static readonly Dictionary<string, string[]> Single = new()
    {
        ["b"] = ["ب"], ["t"] = ["ت", "ط"], ["g"] = ["ج"], ["j"] = ["ج"],
        ["h"] = ["ه", "ح"], ["d"] = ["د", "ض"], ["r"] = ["ر"], ["z"] = ["ز", "ظ"],
        ["s"] = ["س", "ص"], ["f"] = ["ف"], ["q"] = ["ق"], ["k"] = ["ك"], ["l"] = ["ل"],
        ["m"] = ["م"], ["n"] = ["ن"], ["w"] = ["و"], ["y"] = ["ي"],
    };

    // ORDER MATTERS for equal-score ties: merged doubles first.
    private static readonly (string Latin, string[] Arabic)[] Doubled =
        "bdfghjklmnqrstwyz".Select(c => (new string(c, 2), Single.TryGetValue(c.ToString(), out var v) ? v : new[] { c.ToString() })).ToArray();

    /// <summary>
    /// Doubled letters come first and merge into one Arabic letter, then the digit-apostrophe and
    /// two-letter patterns, then single characters; an empty value lets a written vowel be dropped
    /// from the skeleton.
    /// </summary>
    private static readonly (string Pattern, string[] Arabic)[] Rules =
        Doubled.Concat(new (string, string[])[]
        {
        ("3'", new[] { "غ" }), ("7'", new[] { "خ" }), ("6'", new[] { "ظ" }), ("9'", new[] { "ض" }),
        ("sh", new[] { "ش" }), ("ch", new[] { "ش" }), ("kh", new[] { "خ" }), ("gh", new[] { "غ" }),
        ("th", new[] { "ث", "ت" }), ("dh", new[] { "ذ", "ض" }), ("ee", new[] { "ي" }),
        ("ii", new[] { "ي" }), ("oo", new[] { "و" }), ("ou", new[] { "و" }), ("aa", new[] { "ا" }),
        ("ei", new[] { "ي" }), ("ai", new[] { "اي", "ي" }), ("2", new[] { "ق", "ء", "أ", "ا", "ئ" }),
        ("3", new[] { "ع" }), ("5", new[] { "خ" }), ("6", new[] { "ط" }), ("7", new[] { "ح" }),
        ("8", new[] { "ق", "غ" }), ("9", new[] { "ص", "ق" }), ("a", new[] { "ا", "" }),
        ("e", new[] { "ي", "", "ا" }), ("i", new[] { "ي", "" }), ("o", new[] { "و", "" }),
        ("u", new[] { "و", "" }), ("b", new[] { "ب" }), ("p", new[] { "ب" }),
        ("t", new[] { "ت", "ط" }), ("g", new[] { "ج" }), ("j", new[] { "ج" }),
        ("h", new[] { "ه", "ح" }), ("d", new[] { "د", "ض" }), ("r", new[] { "ر" }),
        ("z", new[] { "ز", "ظ" }), ("s", new[] { "س", "ص" }), ("f", new[] { "ف" }),
        ("v", new[] { "ف" }), ("q", new[] { "ق" }), ("k", new[] { "ك" }), ("l", new[] { "ل" }),
        ("m", new[] { "م" }), ("n", new[] { "ن" }), ("w", new[] { "و" }), ("y", new[] { "ي" }),
        ("x", new[] { "كس" }), ("c", new[] { "ك", "س" }),
        }).ToArray();

    /// <summary>
    /// These apply only when they are exactly the rest of the word, e.g. the trailing "a" of "beta"
    /// can also end as ة, ا, ه or ى.
    /// </summary>
    private static readonly (string Ending, string[] Arabic)[] Endings =
    {
        ("ah", ["ة", "ه", "اه"]), ("eh", ["ه", "يه"]), ("an", ["ا", "ان"]), ("a", ["ة", "ا", "ه", "ى"]),
        ("e", ["ي", "ه"]), ("i", ["ي"]), ("y", ["ي"]),
    };

    /// <summary>
    /// Applied only to single-character separators outside tokens.
    /// </summary>
    private static readonly Dictionary<char, char> Punctuation = new()
    {
        ['?'] = '؟', [','] = '،', [';'] = '؛',
    };
}
