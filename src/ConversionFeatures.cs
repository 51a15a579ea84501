/*
 * Builds the fixed-length vector that ConversionClassifier.Probability scores for one typed word
 * and its proposed conversion. The cores of both words go through the decider's tiers, ranks,
 * nearest-spelling lookup and rule decision, and through the language models. The results become
 * 0/1 indicators, scaled scores and a few products of these. The classifier reads weights and
 * normalization statistics by position, so the array order is the contract and must change in step
 * with Names.
 */
namespace Harf.Core;

/// <summary>
/// Features for whether an Arabic/English swap proposed by ConversionDecider
/// should actually be made. Order is fixed and matches Names.
/// </summary>
public static class ConversionFeatures
{
    /// <summary>
    /// There are 33 names, and each one labels the value at the same position in Compute's returned
    /// array.
    /// </summary>
    public static readonly string[] Names =
    [
        "bias", "typed_tier1", "typed_tier2", "typed_tier3", "cand_tier1", "cand_tier2", "cand_tier3",
        "typed_lm", "cand_lm", "lm_gain", "cand_len_le2", "cand_len_3", "cand_len_ge6", "typed_looks_like_typo",
        "context_is_from", "context_is_to", "to_arabic", "rank_gain", "both_ranked", "short_x_context_from",
        "short_x_typo", "lm_gain_x_short", "typed_tier0_x_cand_tier0", "typed_rank_score", "cand_rank_score",
        "typed_near_known", "cand_near_known", "cand_near_x_typed_gibberish", "rules_convert", "typed_log_freq",
        "cand_log_freq", "cand_length", "both_common",
    ];

    public static double[] Compute(string typed, Language from, string candidate, Language to, Language? context,
        ConversionDecider decider, LanguageModels models)
    {
        var typedCore = ConversionDecider.Core(typed);
        var candidateCore = ConversionDecider.Core(candidate);
        // Tiers are capped at 3, so tiers 1 to 3 each get their own indicator. Tier 0, which the
        // later lines treat as unknown, shows up as all three indicators being zero.
        var typedTier = Math.Min(3, decider.Tier(typedCore, from));
        var candidateTier = Math.Min(3, decider.Tier(candidateCore, to));
        // Plausibility is an average log-probability floored at -12, so after dividing by 4 each
        // value lies between -3 and 0.
        var typedPlausibility = models.Plausibility(typedCore, from);
        var candidatePlausibility = models.Plausibility(candidateCore, to);
        var length = Text.Length(candidateCore);
        var shortWord = length <= 3;
        // A word counts as a typo only when it has tier 0 and the lexicon still offers suggestions
        // for it.
        var typo = typedTier == 0 && decider.Lexicon.HasSuggestions(typedCore, from);
        var typedRank = decider.Rank(typedCore, from);
        var candidateRank = decider.Rank(candidateCore, to);
        var rankGain = 0.0;
        var bothRanked = 0.0;
        // Half the difference in log10 rank, which is positive when the candidate is more common.
        // For example, typed rank 10000 and candidate rank 100 give (4 - 2) / 2 = 1. If either
        // rank is missing, both features stay 0.
        if (typedRank is { } a && candidateRank is { } b) { rankGain = (Math.Log10(a) - Math.Log10(b)) / 2; bothRanked = 1; }
        // For unknown words, how common the nearest known spelling is.
        var typedNearScore = typedTier == 0 ? RankScore(decider.Frequency.Nearest(typedCore, from, 30000)?.Rank) : 0;
        // When no nearest spelling is found, the rank is null and the score is 0.
        var candidateNearScore = candidateTier == 0 ? RankScore(decider.Frequency.Nearest(candidateCore, to, 30000)?.Rank) : 0;
        var plausibilityGain = (candidatePlausibility - typedPlausibility) / 4;
        // The cand_near_x_typed_gibberish entry is nonzero only when the typed word's plausibility
        // falls below -4.5.
        return
        [
            1, typedTier == 1 ? 1 : 0, typedTier == 2 ? 1 : 0, typedTier == 3 ? 1 : 0,
            candidateTier == 1 ? 1 : 0, candidateTier == 2 ? 1 : 0, candidateTier == 3 ? 1 : 0,
            typedPlausibility / 4,
            candidatePlausibility / 4,
            plausibilityGain,
            length <= 2 ? 1 : 0, length == 3 ? 1 : 0, length >= 6 ? 1 : 0,
            typo ? 1 : 0,
            context == from ? 1 : 0, context == to ? 1 : 0, to == Language.Arabic ? 1 : 0,
            rankGain, bothRanked,
            context == from && shortWord ? 1 : 0,
            shortWord && typo ? 1 : 0,
            plausibilityGain * (shortWord ? 1 : 0),
            (typedTier == 0 && candidateTier == 0) ? 1 : 0,
            RankScore(typedRank),
            RankScore(candidateRank),
            typedNearScore,
            candidateNearScore,
            candidateNearScore * ((typedPlausibility < -4.5) ? 1 : 0),
            decider.RuleDecision(typedCore, candidateCore, from, to, typedTier, candidateTier, context).Convert ? 1 : 0,
            LogFrequency(typedRank),
            LogFrequency(candidateRank),
            Math.Min(length, 15) / 15.0,
            (typedTier >= 2 && candidateTier >= 2) ? 1 : 0,
        ];

        // Rank 1 gives 1 and rank 100 gives about 1 / (1 + 4.61) = 0.18. An unranked word gives 0.
        double LogFrequency(int? rank) => rank is { } r ? 1 / (1 + Math.Log(r)) : 0.0;

        // 1.0 at rank 1, 0.4 at rank 1,000, 0 by rank 100,000.
        static double RankScore(int? rank) => rank is { } r ? Math.Max(0, 1 - Math.Log10(r) / 5) : 0;
    }
}
