using System.Linq;
using System.Text;

namespace Harf.Core;

/// <summary>
/// Turns logical Arabic text into presentation-form, visually ordered text for
/// renderers that implement neither bidirectional nor connected-script layout.
/// Harf therefore performs this small deterministic projection outside
/// text-engine semantics.
///
/// Shaping:  logical letters and marks -> visible presentation characters
/// Ordering: logical Arabic string -> visual LTR string
///
/// Ordering for a right-to-left line:
///   1. split into directional runs; ASCII letters and all digits form Latin runs,
///      spaces and joiners between Latin words included
///   2. reverse each right-to-left run in place, mirroring paired punctuation
///   3. reverse the sequence of runs
///
/// Reordering operates on clusters of a base character and its combining
/// marks rather than on code points, so that a mark (fatha, damma, kasra,
/// sukun, shadda, tanween) is never split from the letter it sits on.
/// </summary>
public static class ArabicShaper
{
    private const char Tatweel = '\u0640';

    // Combining vowel marks. A reorder must keep each mark attached to its base.
    private static bool IsMark(char c) =>
        c is >= '\u064B' and <= '\u065F' or '\u0670';

    // Arabic presentation forms: [isolated, final, initial, medial]
    private static readonly Dictionary<char, int[]> Table = new()
    {
        ['\u0621'] = [0xFE80, 0xFE80, -1, -1],
        ['\u0622'] = Right(0xFE81), ['\u0623'] = Right(0xFE83), ['\u0624'] = Right(0xFE85),
        ['\u0625'] = Right(0xFE87),
        ['\u0626'] = Dual(0xFE89),  ['\u0627'] = Right(0xFE8D), ['\u0628'] = Dual(0xFE8F),
        ['\u0629'] = Right(0xFE93),
        ['\u062A'] = Dual(0xFE95),  ['\u062B'] = Dual(0xFE99),  ['\u062C'] = Dual(0xFE9D),
        ['\u062D'] = Dual(0xFEA1),  ['\u062E'] = Dual(0xFEA5),
        ['\u062F'] = Right(0xFEA9), ['\u0630'] = Right(0xFEAB), ['\u0631'] = Right(0xFEAD),
        ['\u0632'] = Right(0xFEAF),
        ['\u0633'] = Dual(0xFEB1),  ['\u0634'] = Dual(0xFEB5),  ['\u0635'] = Dual(0xFEB9),
        ['\u0636'] = Dual(0xFEBD),  ['\u0637'] = Dual(0xFEC1),  ['\u0638'] = Dual(0xFEC5),
        ['\u0639'] = Dual(0xFEC9),  ['\u063A'] = Dual(0xFECD),
        ['\u0641'] = Dual(0xFED1),  ['\u0642'] = Dual(0xFED5),  ['\u0643'] = Dual(0xFED9),
        ['\u0644'] = Dual(0xFEDD),  ['\u0645'] = Dual(0xFEE1),  ['\u0646'] = Dual(0xFEE5),
        ['\u0647'] = Dual(0xFEE9),
        ['\u0648'] = Right(0xFEED), ['\u0649'] = Right(0xFEEF), ['\u064A'] = Dual(0xFEF1),
        ['\u067E'] = Dual(0xFB56),  // pe
        ['\u0686'] = Dual(0xFB7A),  // che
        ['\u06AF'] = Dual(0xFB92),  // gaf
        ['\u06A4'] = Dual(0xFB6A),  // ve
    };

    // Dual-joining letters have four forms; right-joining ones only isolated and final.
    private static int[] Dual(int b) => [b, b + 1, b + 2, b + 3];
    private static int[] Right(int b) => [b, b + 1, -1, -1];

    private static bool JoinsForward(char c) =>
        c == Tatweel || (Table.TryGetValue(c, out var f) && f[2] != -1);

    private static bool JoinsBackward(char c) =>
        c == Tatweel || (Table.ContainsKey(c) && c != '\u0621'); // hamza stands alone

    /// <summary>Groups each base character with the combining marks that follow it.</summary>
    private static List<(char Base, string Marks)> Clusters(string text)
    {
        var clusters = new List<(char Base, string Marks)>();
        foreach (var c in text)
            if (clusters.Count > 0 && IsMark(c))
            {
                var m = clusters[^1]; clusters[^1] = (m.Base, m.Marks + c);
            }
            else
                clusters.Add((c, ""));
        return clusters;
    }
    private static readonly Dictionary<char, (int Isolated, int Final)> LamAlef = new()
    {
        ['\u0622'] = (0xFEF5, 0xFEF6),
        ['\u0623'] = (0xFEF7, 0xFEF8),
        ['\u0625'] = (0xFEF9, 0xFEFA),
        ['\u0627'] = (0xFEFB, 0xFEFC),
    };

    public static string Shape(string text)
    {
        var clusters = Clusters(text);
        var result = new StringBuilder();

        for (var i = 0; i < clusters.Count; i++)
        {
            var current = clusters[i].Base;
            char? previous = i > 0 ? clusters[i - 1].Base : null;
            char? next = i + 1 < clusters.Count ? clusters[i + 1].Base : null;

            var connectFromLeft = previous is { } p && JoinsForward(p) && JoinsBackward(current);

            if (current == '\u0644' && next is { } n && LamAlef.TryGetValue(n, out var lamAlef))
            {
                // Fused ligatures cannot be split per letter, so their marks trail the pair.
                result.Append((char)(connectFromLeft ? lamAlef.Final : lamAlef.Isolated))
                      .Append(clusters[i].Marks).Append(clusters[i + 1].Marks);
                i++;
            }
            else if (Table.TryGetValue(current, out var forms))
            {
                var connectToRight = JoinsForward(current) && next is { } nx && JoinsBackward(nx);

                var form = connectFromLeft switch
                {
                    true when connectToRight => forms[3] != -1 ? forms[3] : forms[1],
                    true => forms[1],
                    false when connectToRight => forms[2] != -1 ? forms[2] : forms[0],
                    _ => forms[0],
                };

                result.Append((char)form).Append(clusters[i].Marks);
            }
            else
                result.Append(current).Append(clusters[i].Marks);
        }
        return result.ToString();
    }

    // --- UAX #9 ------------------------------------------------------------

    private static bool IsLtr(string ch) => ch.Length == 1 && (char.IsAsciiLetter(ch[0]) || char.IsDigit(ch[0]));

    // Paired punctuation is mirrored when a right-to-left run is reversed.
    private static readonly Dictionary<string, string> Mirrored = new()
    {
        ["("] = ")", [")"] = "(", ["["] = "]", ["]"] = "[", ["{"] = "}", ["}"] = "{",
        ["<"] = ">", [">"] = "<", ["«"] = "»", ["»"] = "«",
    };

    /// <summary>Reorders a logical right-to-left line into visual left-to-right order, keeping Latin runs intact.</summary>
    public static string VisualOrder(string line)
    {
        var clusters = Clusters(line).Select(c => c.Base + c.Marks).ToList();
        var visual = new List<string>();

        var i = 0;
        while (i < clusters.Count)
        {
            var run = new List<string>();
            var latin = IsLtr(clusters[i]);
            while (i < clusters.Count)
            {
                if (latin && (IsLtr(clusters[i]) || (".,:/-_@' ".Contains(clusters[i])
                              && i + 1 < clusters.Count && IsLtr(clusters[i + 1]))))
                    run.Add(clusters[i++]);
                else if (!latin && !IsLtr(clusters[i]))
                    run.Add(clusters[i++]);
                else
                    break;
            }
            if (latin)
                visual.Add(string.Concat(run));   // UAX#9 L2: Latin stays in place
            else
            {
                run.Reverse();                    // single level, so L2 alone reverses it
                visual.Add(string.Concat(run.Select(c => Mirrored.TryGetValue(c, out var m) ? m : c)));
            }
        }

        visual.Reverse();
        return string.Concat(visual);
    }

    /// <summary>
    /// Prepare Arabic text for applications that forward codepoints, but do not
    /// implement Unicode bidirectional or connected script layout. This is not
    /// WYSIWYG: it trades editor-native semantics for displayable output.
    /// </summary>
    public static string FixForUnsupportedApps(string text) =>
        !text.Any(c => c is >= '\u0600' and <= '\u06FF') ? text
        : string.Join('\n', text.Split('\n').Select(line => VisualOrder(Shape(line))));
}
