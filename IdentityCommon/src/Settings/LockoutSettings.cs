/*
 * Holds lockout settings, defaulting to five failed attempts and fifteen minutes.
 */
namespace Identity.Common.Settings
{
    public class LockoutSettings
    {
        public int MaxFailedAttempts { get; set; } = 5;
        public int LockoutDurationMinutes { get; set; } = 15;
    }
}
