namespace Harf.Core;

public static class LanguageExtensions
{
    /// <summary>The opposite language (convert-to target and provider language).</summary>
    public static Language Other(this Language language) =>
        language == Language.Arabic ? Language.English : Language.Arabic;

    public static string Code(this Language language) =>
        language == Language.Arabic ? "arabic" : "english";
}
