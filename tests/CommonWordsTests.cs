/*
 * Checks that spellings with hamza on alef, tashkeel, tatweel, ta marbuta and alef maqsura find
 * entries stored in plain form.
 */
namespace Harf.Core.Tests;

public class CommonWordsTests
{
    [Fact]
    public void HamzaAlefAndTashkeelSpellingsFindThePlainEntry()
    {
        var frequency = new WordFrequency();
        frequency.LoadFrequencyList("انا\nمدرسة\nالى", Language.Arabic);
        var lexicon = new FrequencyLexicon("انا\nمدرسة\nالى", "");

        Assert.Equal(1, frequency.Rank("أنا", Language.Arabic));
        Assert.Equal(2, frequency.Rank("مَدْرَسَه", Language.Arabic));
        // "إلي" and "الى" both fold to "الي".
        Assert.Equal(3, frequency.Rank("إلي", Language.Arabic));
        Assert.True(lexicon.IsValid("أَنَا", Language.Arabic));
        Assert.True(lexicon.IsValid("مدرســة", Language.Arabic));
        // The 2 is the rank of "مدرسة"; ئ is not folded, so this match is not exact.
        Assert.Equal(("مدرسة", 2), frequency.Nearest("مدرسئ", Language.Arabic, 10));
    }
}
