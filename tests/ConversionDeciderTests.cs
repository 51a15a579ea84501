/*
 * Exercises ConversionDecider on plain rules, on user history and on a classifier loaded from
 * JSON.
 */
namespace Harf.Core.Tests;

public class ConversionDeciderTests
{
    /// <summary>
    /// English ranks are the=1, hello=2, world=3 and house=8000; "فاص" is valid in the lexicon but
    /// has no frequency rank.
    /// </summary>
    private static ConversionDecider RuleDecider()
    {
        var frequency = new WordFrequency();
        frequency.LoadFrequencyList("the\nhello\nworld", Language.English);
        frequency.LoadFrequencyList("كتاب\nبيت", Language.Arabic);
        frequency.AddKnownWords(["house"], 8_000, Language.English);
        return new ConversionDecider(new FrequencyLexicon("كتاب\nبيت\nفاص", "the\nhello\nworld"), frequency);
    }

    [Fact]
    public void RulesConvertKnownCandidatesAndKeepKnownOrUnknownWords()
    {
        var decider = RuleDecider();

        // By the keyboard table ";jhf" is the keys of كتاب typed on the English layout.
        Assert.True(decider.Decide(";jhf", Language.English, "كتاب", Language.Arabic).Convert);
        // "house" has a rank (tier 2) and its candidate none (tier 0), so the typed word stays.
        Assert.Equal(new(false, "typed word is known (tiers 2->0)"),
            decider.Decide("house", Language.English, "اخعسث", Language.Arabic));
        // The candidate كتاب ranks 1 against house at 8000, so it is converted.
        Assert.Equal(new(true, "much more common (1 vs 8000)"),
            decider.Decide("house", Language.English, "كتاب", Language.Arabic));
        Assert.Equal(new(false, "candidate unknown (tiers 0->0)"),
            decider.Decide("qxzv", Language.English, "ضءئر", Language.Arabic));
        // "thw" sits close to "the", so it is kept although its candidate is a lexicon word.
        Assert.Equal(new(false, "typed looks like a typo of the"),
            decider.Decide("thw", Language.English, "فاص", Language.Arabic));
        // A digit inside the candidate fails the Arabic word shape check before any tier is
        // compared.
        Assert.Equal(new(false, "candidate is not a Arabic word shape"),
            decider.Decide("q;", Language.English, "ض1ك", Language.Arabic));
    }

    [Fact]
    public void CommonWordsRankAsTierThree()
    {
        // With an empty lexicon and no frequency data, only the common word lists give tiers and
        // ranks.
        var decider = new ConversionDecider(new FrequencyLexicon("", ""));

        Assert.Equal(3, decider.Tier("The", Language.English));
        // "أنا" folds to "انا", which is in the common Arabic list and so gets rank 100.
        Assert.Equal(100, decider.Rank("أنا", Language.Arabic));
        Assert.Equal(0, decider.Tier("xyzzy", Language.English));
    }

    [Fact]
    public void UserHistoryChangesTheVerdict()
    {
        var decider = RuleDecider();
        // Keeping a word VocabularyThreshold times makes it a personal word, which lifts it to
        // tier 4.
        for (var i = 0; i < UserModel.VocabularyThreshold; i++)
            decider.User.RecordKept("qxzv", Language.English);

        Assert.Equal(1, decider.User.PersonalWordCount);
        Assert.Equal(4, decider.Tier("qxzv", Language.English));
        Assert.Equal("typed word is yours", decider.Decide("qxzv", Language.English, "ضءئر", Language.Arabic).Reason);

        // Teaching a conversion drops the word from the personal words and turns the verdict.
        decider.User.LearnShouldConvert("qxzv", Language.English);
        Assert.Equal(0, decider.User.PersonalWordCount);
        Assert.Equal(new(true, "user taught this one"), decider.Decide("qxzv", Language.English, "ضءئر", Language.Arabic));

        // Teaching a keep overrides the rule that converted ";jhf", and Forget brings that rule
        // back.
        decider.User.LearnShouldNotConvert(";jhf");
        Assert.False(decider.Decide(";jhf", Language.English, "كتاب", Language.Arabic).Convert);
        decider.User.Forget(";jhf");
        Assert.True(decider.Decide(";jhf", Language.English, "كتاب", Language.Arabic).Convert);
    }

    /// <summary>
    /// Quotes every name of ConversionFeatures.Names, in order, to make the JSON features list a
    /// classifier must declare.
    /// </summary>
    private static readonly string Features = string.Join(",", ConversionFeatures.Names.Select(n => $"\"{n}\""));

    private static ConversionDecider ClassifierDecider(string classifier)
    {
        var decider = RuleDecider();
        // Both models hold the same single gram, so typed word and candidate get the same
        // plausibility, -7.60 in the reason below.
        decider.Models = new LanguageModels(new CharNGramModel("x\t1000"), new CharNGramModel("x\t1000"));
        // Doubled braces in the interpolated string write literal JSON braces.
        decider.Classifier = ConversionClassifier.Load($"{{\"features\":[{Features}],{classifier}}}");
        return decider;
    }

    /// <summary>
    /// Builds a network with mean 0, std 1 and the given layers, a 0.5 threshold and a 0.1 assist
    /// threshold.
    /// </summary>
    private static string Network(string layers) =>
        $"\"threshold\":0.5,\"assistThreshold\":0.1,\"network\":{{\"mean\":[0],\"std\":[1],\"layers\":[{layers}]}}";

    [Fact]
    public void ClassifierConvertsOverItsThresholdAndKeepsUnder()
    {
        // A positive weight pushes p over 0.5 and converts; the negative weight below keeps a word
        // the rules would convert.
        Assert.True(ClassifierDecider("\"weights\":[2],\"threshold\":0.5")
            .Decide("qxzv", Language.English, "ضءئر", Language.Arabic).Convert);
        Assert.False(ClassifierDecider("\"weights\":[-2],\"threshold\":0.5")
            .Decide(";jhf", Language.English, "كتاب", Language.Arabic).Convert);
        // The hidden ReLU turns -1 into 0, so the output logit is 1.
        Assert.True(ClassifierDecider(Network("{\"weights\":[[-1]],\"bias\":[0]},{\"weights\":[[3]],\"bias\":[1]}"))
            .Decide("qxzv", Language.English, "ضءئر", Language.Arabic).Convert);
    }

    [Fact]
    public void AssistThresholdConvertsOnlyWhenTheRulesAgreeAndNotWithANetwork()
    {
        // 0.269 is the logistic of -1: under 0.5 but over the 0.1 assist threshold, and the tiers
        // 0 to 3 favour the candidate, so it converts.
        var logistic = ClassifierDecider("\"weights\":[-1],\"threshold\":0.5,\"assistThreshold\":0.1");
        Assert.Equal(new(true, "p=0.269 lm -7.60->-7.60 tiers 0->3, rules agree"),
            logistic.Decide(";jhf", Language.English, "كتاب", Language.Arabic));
        // Here the rules do not favour the candidate, so the assist threshold gives no conversion.
        Assert.False(logistic.Decide("qxzv", Language.English, "ضءئر", Language.Arabic).Convert);
        // The same logit through a network does not convert, since the assist threshold is not
        // used with a network.
        Assert.False(ClassifierDecider(Network("{\"weights\":[[-1]],\"bias\":[0]}"))
            .Decide(";jhf", Language.English, "كتاب", Language.Arabic).Convert);
    }

    [Fact]
    public void ATypoCandidateGetsItsReplacement()
    {
        var decider = ClassifierDecider("\"weights\":[3],\"threshold\":0.5");

        // The candidate "helo!" is replaced by the ranked word "hello" with its "!" kept.
        Assert.Equal("hello!", decider.Decide("اثمخ!", Language.Arabic, "helo!", Language.English).Replacement);
        Assert.Null(decider.Decide("f;jhf", Language.English, "بكتاب", Language.Arabic).Replacement);
    }
}
