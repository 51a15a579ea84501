/*
 * Lists the two languages the other code distinguishes.
 */
namespace Harf.Core;

public enum Language
{
    Arabic = 0,
    English = 1,
}
