using System.Globalization;

namespace Harf.Core;

/// <summary>
/// Grapheme-cluster helpers. Typing-unit primitives in this engine operate over
/// Unicode grapheme clusters so combining marks (تشكيل diacritics) and ZWJ emoji
/// sequences are never split like code-unit indexing would split them.
/// </summary>
public static class Text
{
    public static string[] Graphemes(string s)
    {
        var list = new List<string>(s.Length);
        var enumerator = StringInfo.GetTextElementEnumerator(s);
        while (enumerator.MoveNext()) list.Add((string)enumerator.Current);
        return list.ToArray();
    }

    public static int Length(string s) => new StringInfo(s).LengthInTextElements;

    /// <summary>Unicode scalar values of a string (surrogate pairs joined).</summary>
    public static IEnumerable<int> Scalars(string s)
    {
        for (int i = 0; i < s.Length; i++)
        {
            if (char.IsHighSurrogate(s[i]) && i + 1 < s.Length)
            {
                yield return char.ConvertToUtf32(s[i], s[i + 1]);
                i++;
            }
            else yield return s[i];
        }
    }
}
