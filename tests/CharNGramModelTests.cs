/*
 * Builds tiny character n-gram models from counts made in the test and checks that
 * LanguageModels.Plausibility ranks words of a language above random letters.
 */
namespace Harf.Core.Tests;

public class CharNGramModelTests
{
    // Counts every n-gram of one to four graphemes of the words, with ^ and $ at their edges.
    private static CharNGramModel Train(params string[] words)
    {
        var counts = new Dictionary<string, int>();
        foreach (var word in words)
        {
            // The ^ and $ marks let edges be counted: for "ab", the two-grapheme grams are "^a",
            // "ab" and "b$".
            var graphemes = Text.Graphemes("^" + word + "$");
            for (var n = 1; n <= CharNGramModel.Order; n++)
                for (var i = 0; i + n <= graphemes.Length; i++)
                {
                    var gram = string.Concat(graphemes[i..(i + n)]);
                    counts[gram] = counts.GetValueOrDefault(gram) + 1;
                }
        }
        // Each gram is written as gram, tab, count on its own line, the text form the
        // CharNGramModel constructor reads.
        return new CharNGramModel(string.Join("\n", counts.Select(pair => $"{pair.Key}\t{pair.Value}")));
    }

    [Fact]
    public void AWordOfTheLanguageScoresAboveOneThatIsNot()
    {
        var models = new LanguageModels(Train("كتاب", "مكتبة", "كاتب"), Train("there", "these", "other"));

        // Capitals and trailing punctuation in "These!" still leave it above a run of rare
        // letters.
        Assert.True(models.Plausibility("These!", Language.English) > models.Plausibility("xqzvk", Language.English));
        Assert.True(models.Plausibility("مكتبه", Language.Arabic) > models.Plausibility("ظغضث", Language.Arabic));
        // An Arabic word scored by the English model comes out at exactly -12.
        Assert.Equal(-12, models.Plausibility("كتاب", Language.English));
    }
}
