using System.Text;

namespace Harf.Core;

/// <summary>
/// Maps Arabic-Indic and Persian (Extended Arabic-Indic) digits to their
/// ASCII form at the input boundary, so downstream code treats them like
/// Western numbers.
/// </summary>
public static class DigitNormalizer
{
    /// <summary>Arabic-Indic or Persian digit → '0'..'9'; null for every other char.</summary>
    public static char? AsciiDigit(char c) =>
        c is >= '\u0660' and <= '\u0669' ? (char)(c - 0x0660 + '0')
        : c is >= '\u06F0' and <= '\u06F9' ? (char)(c - 0x06F0 + '0')
        : null;

    /// <summary>
    /// Returns the same <paramref name="text"/> instance when no such digit
    /// is present.
    /// </summary>
    public static string Normalize(string text)
    {
        StringBuilder? output = null;
        for (var i = 0; i < text.Length; i++)
            if (AsciiDigit(text[i]) is { } digit)
            {
                output ??= new StringBuilder(text, 0, i, text.Length);
                output.Append(digit);
            }
            else output?.Append(text[i]);
        return output?.ToString() ?? text;
    }
}
