/*
 * Checks that Arabic-Indic and Persian digits become ASCII, and input without them returns the
 * same instance.
 */
namespace Harf.Core.Tests;

public class DigitNormalizerTests
{
    [Fact]
    public void MapsArabicIndicAndPersianDigitsToAscii()
    {
        Assert.Equal("a 2024, 56", DigitNormalizer.Normalize("a ٢٠٢٤, ۵۶"));

        var plain = "no digits 12";
        Assert.Same(plain, DigitNormalizer.Normalize(plain));
    }
}
