namespace Identity.Application.Helper;

/// <summary>
/// Strongly-typed configuration for outbound email (SMTP) used by password reset flow.
/// Bound from the "Email" section of appsettings/environment.
/// </summary>
public class EmailSettings
{
    /// <summary>
    /// Name of the configuration section these settings bind from. Defaults apply to any key the
    /// section omits: port 587, an empty host and credentials, and 15 minutes for temporary
    /// password expiry.
    /// </summary>
    public const string SectionName = "Email";

    /// <summary>SMTP server hostname (e.g. smtp.gmail.com).</summary>
    public string SmtpHost { get; set; } = string.Empty;

    /// <summary>SMTP server port (587 = STARTTLS, 465 = SSL/TLS, 25 = unencrypted).</summary>
    public int SmtpPort { get; set; } = 587;

    /// <summary>From-address that recipients will see.</summary>
    public string SenderAddress { get; set; } = "Security@mailsender.example";

    /// <summary>Display name for the sender.</summary>
    public string SenderName { get; set; } = "Security";

    /// <summary>SMTP authentication username (usually same as SenderAddress).</summary>
    public string Username { get; set; } = string.Empty;

    /// <summary>SMTP authentication password or App Password.</summary>
    public string Password { get; set; } = string.Empty;

    /// <summary>Minutes before the emailed temporary password expires.</summary>
    public int TempPasswordExpiryMinutes { get; set; } = 15;
}
