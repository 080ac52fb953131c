/*
 * Culture names in language-region form, plus folder and list names used to locate localization
 * data.
 */
namespace GalvaRio.Localization
{
    public static class LocalizationConstant
    {
        // Locale Culture definition
        public const string German = "de-DE";
        public const string English = "en-US";

        public const string LOCALIZATION_FOLDER = "Localization";
        public const string LOCALIZATION_FILE_LIST = "LocalizationList";
    }
}
