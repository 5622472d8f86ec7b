using Identity.Domain.Enum;

namespace Identity.Application.Helper;

/// <summary>
/// Helper for password state management.
/// </summary>
public static class PasswordStateHelper
{
    /// <summary>
    /// Determines if a password state requires user action (password change).
    /// </summary>
    public static bool RequiresReset(PasswordState state)
    {
        // Every state other than Normal counts as needing a reset, including enum values added
        // later.
        return state != PasswordState.Normal;
    }

    /// <summary>
    /// Gets the display message for a password state.
    /// </summary>
    public static string? GetMessage(PasswordState state)
    {
        // Unknown states give null here, yet RequiresReset still returns true for them.
        return state switch
        {
            PasswordState.Normal => null,
            PasswordState.FirstLogin => "This is your first log in. You must change the password before accessing the system.",
            PasswordState.Expired => "Your password has expired.",
            PasswordState.MandatoryReset => "Your password has been reset by the administrator. You must set a new password to continue.",
            PasswordState.ForgotPassword => "You have requested a password reset. You must set a new password to continue.",
            _ => null
        };
    }

    /// <summary>
    /// Checks if password is approaching expiry (within 3 days).
    /// </summary>
    public static string? GetExpiryNotification(PasswordState state, DateTime? lastPasswordChangedAt, int expiryMonths)
    {
        // Warns only in the Normal state when a change date is known.
        if (state != PasswordState.Normal || lastPasswordChangedAt == null)
            return null;

        // Expiry is counted expiryMonths months from the change date, with the time of day dropped.
        var expiryDate = lastPasswordChangedAt.Value.AddMonths(expiryMonths).Date;
        var today = DateTime.UtcNow.Date;
        var daysRemaining = (int)(expiryDate - today).TotalDays;

        // Three days before the expiry date a warning is shown. On that date, 0 remain and no
        // warning is shown.
        if (daysRemaining <= 3 && daysRemaining > 0)
            return $"Your password will expire in {daysRemaining} day(s).";

        return null;
    }
}
