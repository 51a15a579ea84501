/*
 * Builds a FrancoConverter with no character models and a small Arabic list, then checks line
 * conversion and LooksLikeFranco.
 */
namespace Harf.Core.Tests;

public class FrancoConverterTests
{
    private static FrancoConverter Converter()
    {
        var frequency = new WordFrequency();
        frequency.LoadFrequencyList("يا\nحلو\nبيت\nعربي", Language.Arabic);
        return new FrancoConverter(null, frequency);
    }

    [Fact]
    public void ConvertsALineToArabicScript()
    {
        // The digit 3 inside a word reads as ع, and ? becomes the Arabic question mark.
        Assert.Equal("ازيك يا على؟", Converter().Convert("ezayak ya 3ala?"));
    }

    [Fact]
    public void JoinsTheArticleReadsFrancoDigitsAndKeepsNumbers()
    {
        var converter = Converter();

        // "el" and "al" join the next word as ال, and the comma becomes the Arabic comma.
        Assert.Equal("البيت، الحلو", converter.Convert("el bet, al 7elw"));
        // A whole number such as 2024 stays in digits.
        Assert.Equal("عربي 2024", converter.Convert("3arabi 2024"));
        Assert.Equal("ايش", converter.Convert("eish"));
    }

    [Fact]
    public void LooksLikeFrancoWhenAWordHasFrancoDigits()
    {
        Assert.True(FrancoConverter.LooksLikeFranco("3ala"));
        // A digit followed by an apostrophe also counts as Franco.
        Assert.True(FrancoConverter.LooksLikeFranco("3'ali"));
        Assert.False(FrancoConverter.LooksLikeFranco("hello"));
    }
}
