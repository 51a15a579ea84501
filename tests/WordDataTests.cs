/*
 * Each test writes data files into its own temporary directory and reads them back through
 * WordData; Dispose deletes the directory with its contents.
 */
namespace Harf.Core.Tests;

public sealed class WordDataTests : IDisposable
{
    private readonly string directory = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(directory, true);

    private void Write(string name, string text) => File.WriteAllText(Path.Combine(directory, name), text);

    [Fact]
    public void LoadsFrequencyListsAndVocabularyFilesAtTheirRanks()
    {
        // Ranks follow line order in "word count" lines: في 1, من 2, ازيك 3; CRLF endings and
        // blank lines are skipped.
        Write("ar_50k.txt", "في 900\r\nمن 800\n\nازيك 10\n");
        Write("en_50k.txt", "the 5000\nhouse 30\n");
        // Vocabulary words without a rank get 500 in Arabic and 800 in English below; "ازيك" keeps
        // its list rank 3.
        Write("egyptian.txt", "# Egyptian words\nازيك\nعايز\n");
        // Surrounding spaces and tabs are trimmed, and the lookup of "Dude" ignores case.
        Write("en_extra.txt", "  dude\t\n");

        var frequency = WordData.Load(directory);

        Assert.Equal(2, frequency.Rank("من", Language.Arabic));
        Assert.Equal(3, frequency.Rank("ازيك", Language.Arabic));
        Assert.Equal(500, frequency.Rank("عايز", Language.Arabic));
        Assert.Equal(800, frequency.Rank("Dude", Language.English));
        // A line starting with # is not stored as a word, and a count is not stored as a word
        // either.
        Assert.Null(frequency.Rank("# Egyptian words", Language.Arabic));
        Assert.Null(frequency.Rank("5000", Language.English));
        Assert.Equal(("house", 2), frequency.Nearest("hosue", Language.English, 10));
        // The same lookup with a limit of 1 finds nothing.
        Assert.Null(frequency.Nearest("hosue", Language.English, 1));
        // A missing directory gives an empty frequency set, not an exception.
        Assert.True(WordData.Load(Path.Combine(directory, "missing")).IsEmpty);
    }

    [Fact]
    public void LoadsTheLexicon()
    {
        Write("ar.txt", "كتاب\r\nمكتبة\n");
        Write("en.txt", "house\nwords\n");

        var lexicon = WordData.LoadLexicon(directory);

        // "مكتبه" matches the stored "مكتبة" after folding, and each lexicon answers only for its
        // own language.
        Assert.True(lexicon.IsValid("مكتبه", Language.Arabic));
        Assert.True(lexicon.IsValid("House", Language.English));
        Assert.False(lexicon.IsValid("house", Language.Arabic));
        Assert.True(lexicon.HasSuggestions("hosue", Language.English));
        Assert.True(lexicon.HasSuggestions("كتب", Language.Arabic));
        Assert.False(lexicon.HasSuggestions("zzzzz", Language.English));
    }

    [Fact]
    public void LoadModelReturnsNullForOtherFeaturesOrAMissingFile()
    {
        string Classifier(IEnumerable<string> features) =>
            $"{{\"features\":[{string.Join(",", features.Select(f => $"\"{f}\""))}],\"weights\":[1],\"threshold\":0.5}}";
        Write("classifier_frequency.json", Classifier(ConversionFeatures.Names));
        Write("ngram_ar.txt", "ا\t10\n");
        Write("ngram_en.txt", "a\t10\n");

        // A classifier listing exactly ConversionFeatures.Names loads, with its threshold.
        Assert.Equal(0.5, WordData.LoadModel(directory)?.Classifier.Threshold);

        // One feature fewer makes the whole model null.
        Write("classifier_frequency.json", Classifier(ConversionFeatures.Names.SkipLast(1)));
        Assert.Null(WordData.LoadModel(directory));

        Write("classifier_frequency.json", Classifier(ConversionFeatures.Names));
        // A missing n-gram file also makes the model null, though the classifier is valid.
        File.Delete(Path.Combine(directory, "ngram_en.txt"));
        Assert.Null(WordData.LoadModel(directory));
    }
}
