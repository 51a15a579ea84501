namespace Harf.Core;

/// <summary>Builds lookup data used by automatic conversion.</summary>
public static class WordData
{
    /// <summary>
    /// Loads the data from the given directory of `.txt` files:
    /// the Arabic and English frequency lists, then the vocabulary files,
    /// each added at a fixed rank:
    ///     egyptian.txt
    ///     egyptian_expressions.txt
    ///     egyptian_generated.txt
    ///     en_extra.txt
    ///     names_ar/en.txt             (names)
    /// Missing files are skipped.
    /// </summary>
    public static WordFrequency Load(string wordsDirectory)
    {
        var frequency = new WordFrequency();
        string? ar = Read("ar_50k.txt");
        if (ar != null) frequency.LoadFrequencyList(ar, Language.Arabic);
        string? en = Read("en_50k.txt");
        if (en != null) frequency.LoadFrequencyList(en, Language.English);

        AddVocabularyFile("egyptian.txt", 500, Language.Arabic);
        AddVocabularyFile("egyptian_expressions.txt", 500, Language.Arabic);
        AddVocabularyFile("egyptian_generated.txt", 8_000, Language.Arabic);
        AddVocabularyFile("en_extra.txt", 800, Language.English);
        AddVocabularyFile("names_ar.txt", 1_500, Language.Arabic);
        AddVocabularyFile("names_en.txt", 1_500, Language.English);
        return frequency;

        string? Read(string name)
        {
            string path = Path.Combine(wordsDirectory, name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        void AddVocabularyFile(string name, int rank, Language language)
        {
            string? text = Read(name);
            if (text != null)
                frequency.AddKnownWords(Words(text), rank, language);
        }
    }

    private static string[] Words(string text) => text
        .Split('\n', '\r')
        .Select(l => l.Trim([' ', '\t']))
        .Where(l => l.Length > 0 && !l.StartsWith('#'))
        .ToArray();

    /// <summary>The morphological lexicon: lemmas and inflections.</summary>
    public static FrequencyLexicon LoadLexicon(string lexiconDirectory) =>
        new(File.ReadAllText(Path.Combine(lexiconDirectory, "ar.txt")),
            File.ReadAllText(Path.Combine(lexiconDirectory, "en.txt")));

    /// <summary>The language models and the classifier, or null if they cannot be loaded.</summary>
    public static (LanguageModels Models, ConversionClassifier Classifier)? LoadModel(
        string modelDirectory, string classifierFile = "classifier_frequency.json")
    {
        try
        {
            ConversionClassifier classifier =
                ConversionClassifier.Load(File.ReadAllText(Path.Combine(modelDirectory, classifierFile)));
            if (!classifier.Features.SequenceEqual(ConversionFeatures.Names))
                return null; // the classifier was trained on other features

            var models = new LanguageModels(
                new CharNGramModel(File.ReadAllText(Path.Combine(modelDirectory, "ngram_ar.txt"))),
                new CharNGramModel(File.ReadAllText(Path.Combine(modelDirectory, "ngram_en.txt"))));
            return (models, classifier);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
