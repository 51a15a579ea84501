/*
 * Checks layout conversion in both directions on a five-key table, where one key gives a
 * two-letter lam-alef.
 */
namespace Harf.Core.Tests;

public class LayoutConversionTests
{
    private static readonly Dictionary<string, string> EnglishToArabic = new()
    {
        ["h"] = "ا", ["g"] = "ل", ["s"] = "س", ["l"] = "م", ["b"] = "لا",
    };

    private static readonly Dictionary<string, string> ArabicToEnglish =
        EnglishToArabic.ToDictionary(pair => pair.Value, pair => pair.Key);

    [Fact]
    public void ConvertsALineToTheOtherLanguageInBothDirections()
    {
        var converter = new TextConverter(ArabicToEnglish, EnglishToArabic);

        // Each result pairs the converted text with its target language.
        Assert.Equal(("السلام سلم", Language.Arabic), converter.Convert("hgsghl sgl"));
        Assert.Equal(("hsl sgl!", Language.English), converter.Convert("اسم سلم!"));
        // A line with no mapped letters gives null.
        Assert.Null(converter.Convert("123 !?"));
    }

    [Fact]
    public void PairMatchLosesToGraphemeReadingOnlyWhenTheLexiconSaysSo()
    {
        var converter = new TextConverter(ArabicToEnglish, EnglishToArabic);
        // Without a lexicon, "لا" is read as the single key b.
        Assert.Equal("b", converter.Convert("لا")?.Text);

        converter.Lexicon = new FrequencyLexicon("", "gh");
        // When only the letter-by-letter reading "gh" is a lexicon word, it wins.
        Assert.Equal("gh", converter.Convert("لا")?.Text);

        converter.Lexicon = new FrequencyLexicon("", "gh\nb");
        // When both readings are words, the single key b wins again.
        Assert.Equal("b", converter.Convert("لا")?.Text);
    }
}
