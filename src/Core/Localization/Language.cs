/*
 * Enumerates the two localization languages, English and Russian.
 */
namespace Core.Localization
{
    public enum Language
    {
        English,
        Russian,
    }
}
