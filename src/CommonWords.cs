using System.Text;

namespace Harf.Core;

/// <summary>
/// The most common words of each language, and the one normalized form in
/// which Arabic words are keyed, compared and scored.
/// </summary>
public static class CommonWords
{
    private static readonly HashSet<string> Arabic = new(
        ("في من على الى عن مع ان لا ما لم لن ليس هذا هذه ذلك تلك هو هي هم هما انا انت انتي انتم نحن احنا " +
         "الذي التي الذين كان كانت يكون كل بعض غير بين عند قبل بعد حتى او ثم لكن بل اذا لو كيف ماذا متى " +
         "اين لماذا هل كم اي نعم ايوه مش ايه كده فين ليه ازاي امتى مين عايز ده دي دول بس كمان يعني طب طيب " +
         "خلاص لسه اوي جدا قال قد كما ايضا فقط السلام عليكم مرحبا اهلا شكرا صباح مساء الخير والله الحمدلله " +
         "انشاءالله يا هنا هناك الان اليوم يوم شيء حاجة كنت عندي عنده لي له لها فيه منه عليه به مفيش اللي")
        .Split(' ').Select(NormalizeArabic));

    private static readonly HashSet<string> English = new(
        ("the be to of and a in that have i it for not on with he as you do at this but his by from they we " +
         "say her she or an will my one all would there their what so up out if about who get which go me " +
         "when make can like time no just him know take people into year your good some could them see " +
         "other than then now look only come its over think also back after use two how our work first well " +
         "way even new want because any these give day most us is are was were been has had did does am yes " +
         "hello hi thanks please where why here very don't i'm it's can't ok okay").Split(' '));

    /// <summary>Whether the word is one of the language's most common words.</summary>
    public static bool Contains(string word, Language language) =>
        (language == Language.Arabic ? Arabic : English).Contains(WordFrequency.Normalize(word, language));

    /// <summary>
    /// Drops tashkeel and tatweel, writes every alef form as bare alef, ى as ي
    /// and ة as ه; hamza on its own, on waw or on ya stays.
    /// </summary>
    public static string NormalizeArabic(string word)
    {
        var result = new StringBuilder(word.Length);
        foreach (var c in word)
            if (!ConversionDecider.IsArabicMark(c) && c != '\u0670')
                result.Append(c switch
                {
                    'أ' or 'إ' or 'آ' or 'ٱ' => 'ا',
                    'ى' => 'ي',
                    'ة' => 'ه',
                    _ => c,
                });
        return result.ToString();
    }
}
