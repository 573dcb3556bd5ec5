/*
 * Supported languages with explicit values 0 to 11, so stored numbers stay tied to each language.
 */
namespace SelviNia.Settings
{
    public enum LocaLanguage
{
    english = 0,
    german = 1,
    french = 2,
    italian = 3,
    spanishspain = 4,
    portuguesebrazil = 5,
    dutch = 6,
    polish = 7,
    russian = 8,
    japanese = 9,
    korean = 10,
    chinesesimple = 11

}
}
