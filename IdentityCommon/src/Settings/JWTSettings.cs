/*
 * Filled by CommonResolver from the "JWTSettings" section and registered as a singleton.
 */
namespace Identity.Common.Settings;

public class JWTSettings
{
    public string Key { get; set; }
    public string Issuer { get; set; }
    public string Audience { get; set; }
    public int AccessTokenDurationInMinutes { get; set; }
    public int RefreshTokenTokenDurationInHours { get; set; }

}
