/*
 * Exposes localized strings read once from LocalizationFile.json; GeneralSuccess returns the
 * current culture's text.
 */
namespace Identity.Application.Localization
{
    internal class LocalizationService : LocalizationFileReader, ILocalizationService
    {

        public LocalizationService() : base("LocalizationFile")
        {
        }

        public string GeneralSuccess => GetValue("GeneralSuccess");
    }
}
