namespace Harf.Core;

/// <summary>Checks whether a word is valid in a language and whether suggestions exist for it.</summary>
public interface ILexicon
{
    bool IsValid(string word, Language language);
    bool HasSuggestions(string word, Language language);
}
