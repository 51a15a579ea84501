namespace Harf.Core.Tests;

public class ArabicShaperTests
{
    [Fact]
    public void ShapesLettersIntoTheirJoiningForms()
    {
        // بيت: initial ب, medial ي, final ت, shown right to left.
        Assert.Equal("\uFE96\uFEF4\uFE91", ArabicShaper.FixForUnsupportedApps("بيت"));
        // ب isolated, then a final ر after a dual-joining letter, then an isolated ا after it.
        Assert.Equal("\uFE8D\uFEAE\uFE91 \uFE8F", ArabicShaper.FixForUnsupportedApps("ب برا"));
    }

    [Fact]
    public void FusesLamAlefAndKeepsMarksOnTheirLetter()
    {
        Assert.Equal("\uFEFB", ArabicShaper.FixForUnsupportedApps("لا"));
        Assert.Equal("\uFEFC\uFEB3", ArabicShaper.FixForUnsupportedApps("سلا"));
        Assert.Equal("\uFE8F\u064F\uFE8E\uFE98\u064E\uFEDB\u0650", ArabicShaper.FixForUnsupportedApps("كِتَابُ"));
    }

    [Fact]
    public void OrdersVisuallyKeepingLatinRunsAndMirroringBrackets()
    {
        Assert.Equal("(abc) \uFE8F", ArabicShaper.FixForUnsupportedApps("ب (abc)"));
        Assert.Equal("\uFE8F\n\uFE8F", ArabicShaper.FixForUnsupportedApps("ب\nب"));
        Assert.Equal("hello world \uFE8F", ArabicShaper.FixForUnsupportedApps("ب hello world"));
        Assert.Equal("١٢٣ \uFE8F", ArabicShaper.FixForUnsupportedApps("ب ١٢٣"));

        var latin = "plain (text)";
        Assert.Same(latin, ArabicShaper.FixForUnsupportedApps(latin));
    }
}
