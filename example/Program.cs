/*
 * Normalizes digits in the typed line and loads word data and an optional model from the data
 * directory, then takes one of two paths. If any word with an ASCII letter looks like Franco,
 * FrancoConverter rewrites the whole line in Arabic script. Otherwise TextConverter maps the line
 * through the keyboard tables, and a ConversionDecider chooses, word by word, between the typed
 * word and its candidate. Either result is then shaped by ArabicShaper and printed. Returns 1 when
 * there are too few arguments and 0 otherwise.
 */
using Harf.Core;

// The host's part of a keyboard app: layout tables, data loading, and one pass
// of the engine over a typed line.
if (args.Length < 2)
{
    Console.WriteLine("usage: dotnet run --project example -- <data-dir> <text...>");
    return 1;
}

// args[0] is the data directory; every later argument is joined with single spaces into one line,
// so "a b" quoted or unquoted gives the same text.
var text = DigitNormalizer.Normalize(string.Join(' ', args[1..]));
var frequency = WordData.Load(Path.Combine(args[0], "words"));
var lexicon = WordData.LoadLexicon(Path.Combine(args[0], "lexicon"));
var model = WordData.LoadModel(Path.Combine(args[0], "model"));
var user = new UserModel();
var output = text;

// The && short-circuits, so a word with no ASCII letter, such as "2024" or an Arabic word, never
// reaches LooksLikeFranco.
if (text.Split(' ').Any(word => word.Any(char.IsAsciiLetter) && FrancoConverter.LooksLikeFranco(word)))
{
    // model is null when LoadModel finds no usable model, and then null models are passed on.
    output = new FrancoConverter(model?.Models, frequency, user).Convert(text);
    Console.WriteLine($"franco: {output}");
}
else if (new TextConverter(Layout.ArabicToEnglish, Layout.EnglishToArabic, lexicon).Convert(text) is var (converted, target))
{
    var decider = new ConversionDecider(lexicon, frequency, user, model?.Models, model?.Classifier);
    var words = new List<string>();
    // Zip pairs the typed and converted words by position and stops at the shorter sequence, so
    // the i-th typed word is judged against the i-th candidate.
    foreach (var (typed, candidate) in text.Split(' ').Zip(converted.Split(' ')))
    {
        var decision = decider.Decide(typed, target.Other(), candidate, target);
        Console.WriteLine($"{typed} -> {candidate}: {(decision.Convert ? "convert" : "keep")} ({decision.Reason})");
        // A conversion with no Replacement falls back to the layout candidate; a keep always
        // writes the word as typed.
        words.Add(decision.Convert ? decision.Replacement ?? candidate : typed);
    }
    output = string.Join(' ', words);
    Console.WriteLine($"output: {output}");
}
else
    Console.WriteLine("no letters to convert");

Console.WriteLine($"shaped: {ArabicShaper.FixForUnsupportedApps(output)}");
return 0;

/// <summary>The standard Arabic (101) keyboard against US QWERTY.</summary>
static class Layout
{
    /// <summary>
    /// Keys are US QWERTY keys and values the Arabic letter on the same key; uppercase keys are
    /// shifted keys, and b, T, G and B give two-letter lam-alef strings.
    /// </summary>
    public static readonly Dictionary<string, string> EnglishToArabic = new()
    {
        ["`"] = "ذ", ["q"] = "ض", ["w"] = "ص", ["e"] = "ث", ["r"] = "ق", ["t"] = "ف", ["y"] = "غ",
        ["u"] = "ع", ["i"] = "ه", ["o"] = "خ", ["p"] = "ح", ["["] = "ج", ["]"] = "د",
        ["a"] = "ش", ["s"] = "س", ["d"] = "ي", ["f"] = "ب", ["g"] = "ل", ["h"] = "ا", ["j"] = "ت",
        ["k"] = "ن", ["l"] = "م", [";"] = "ك", ["'"] = "ط",
        ["z"] = "ئ", ["x"] = "ء", ["c"] = "ؤ", ["v"] = "ر", ["b"] = "لا", ["n"] = "ى", ["m"] = "ة",
        [","] = "و", ["."] = "ز", ["/"] = "ظ",
        ["T"] = "لإ", ["Y"] = "إ", ["G"] = "لأ", ["H"] = "أ", ["B"] = "لآ", ["N"] = "آ",
    };

    /// <summary>
    /// ToDictionary throws on a duplicate key, so every Arabic value above must appear only once.
    /// </summary>
    public static readonly Dictionary<string, string> ArabicToEnglish =
        EnglishToArabic.ToDictionary(pair => pair.Value, pair => pair.Key);
}
