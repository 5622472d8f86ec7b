/*
 * Exposes the localized general success message as a read-only string.
 */
namespace Identity.Application.Localization
{
	public interface ILocalizationService
	{
		string GeneralSuccess { get; }
	}
}
