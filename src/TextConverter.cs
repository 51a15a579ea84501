using System.Text;

namespace Harf.Core;

/// <summary>
/// Keyboard-layout conversion: convert a running line to the other language
/// through the layout tables, word by word. The direction is detected from the
/// running text. Each word is mapped both by longest match and grapheme by
/// grapheme, and the result that checks as a real word in the target language
/// wins.
/// </summary>
public sealed class TextConverter
{
    public IReadOnlyDictionary<string, string> ArabicToEnglish { get; }
    public IReadOnlyDictionary<string, string> EnglishToArabic { get; }
    /// <summary>Optional lexicon used to pick the real-word conversion.</summary>
    public ILexicon? Lexicon { get; set; }

    public TextConverter(
        IReadOnlyDictionary<string, string> arabicToEnglish,
        IReadOnlyDictionary<string, string> englishToArabic,
        ILexicon? lexicon = null)
    {
        ArabicToEnglish = arabicToEnglish;
        EnglishToArabic = englishToArabic;
        Lexicon = lexicon;
    }

    /// <summary>Converted run + target language.</summary>
    public (string Text, Language Target)? Convert(string text)
    {
        var scalars = Text.Scalars(text).ToList();
        int arabic = scalars.Count(ConversionDecider.IsArabicLetter);
        int latin = scalars.Count(ConversionDecider.IsLatinLetter);
        if (arabic + latin == 0)
            return null;
        Language target = arabic > latin ? Language.English : Language.Arabic;
        var mapping = target == Language.English ? ArabicToEnglish : EnglishToArabic;
        var result = new StringBuilder();
        var word = new StringBuilder();
        foreach (string grapheme in Text.Graphemes(text))
        {
            if (char.IsWhiteSpace(grapheme[0]))
            {
                result.Append(ConvertWord(word.ToString(), mapping, target: target)).Append(grapheme);
                word.Clear();
            }
            else
                word.Append(grapheme);
        }
        result.Append(ConvertWord(word.ToString(), mapping, target: target));
        return (result.ToString(), target);
    }

    /// <summary>
    /// The longest-match conversion wins unless only the grapheme-by-grapheme
    /// conversion checks as a real target-language word. A lexicon-less
    /// consumer gets the longest-match conversion.
    /// </summary>
    private string ConvertWord(string word, IReadOnlyDictionary<string, string> map, Language target)
    {
        bool Valid(string w) => Lexicon != null && Lexicon.IsValid(ConversionDecider.Core(w), target);
        string longest = Map(word, map, longestMatch: true);
        string perGrapheme = Map(word, map, longestMatch: false);
        if (longest == perGrapheme || Lexicon == null) return longest;
        return Valid(longest) || !Valid(perGrapheme) ? longest : perGrapheme;
    }

    private static string Map(string word, IReadOnlyDictionary<string, string> map, bool longestMatch)
    {
        string[] graphemes = Text.Graphemes(word);
        var result = new StringBuilder();
        for (int i = 0; i < graphemes.Length; i++)
        {
            if (longestMatch && i + 1 < graphemes.Length &&
                map.TryGetValue(graphemes[i] + graphemes[i + 1], out string? pair))
            {
                result.Append(pair);
                i++;
            }
            else
                result.Append(map.TryGetValue(graphemes[i], out string? single) ? single : graphemes[i]);
        }
        return result.ToString();
    }
}
