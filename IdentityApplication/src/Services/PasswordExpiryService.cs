/*
 * Marks users' Active passwords as Expired when their last change is older than the configured
 * number of months, and returns how many users it changed.
 */
using Identity.Application.IServices;
using Identity.Common.Configuration;
using Identity.Domain.Enum;
using Identity.Infrastructure.UnitOfWork;

namespace Identity.Application.Services
{
    /// <summary>
    /// With PasswordPolicy.ExpiryEnabled, marks Active passwords changed more than ExpiryMonths
    /// ago as Expired.
    /// </summary>
    internal class PasswordExpiryService : IPasswordExpiryService
    {
        private readonly IUnitOfWork _unitOfWork;
        private readonly IAppConfigurationProvider _config;

        public PasswordExpiryService(IUnitOfWork unitOfWork, IAppConfigurationProvider config)
        {
            _unitOfWork = unitOfWork;
            _config = config;
        }

        public async Task<int> ExpireOldPasswordsAsync()
        {
            if (!_config.Get(AppConfigKey.PasswordPolicy.ExpiryEnabled))
                return 0;

            // AddMonths keeps the calendar day where it can and clamps to the month's last day
            // otherwise, so three months back from the 31st can land on the 28th, 29th or 30th.
            var cutoff = DateTime.UtcNow.AddMonths(-_config.Get(AppConfigKey.PasswordPolicy.ExpiryMonths));
            // Users with no recorded change are never expired, and a change made exactly at the
            // cutoff is kept.
            var users = await _unitOfWork.UserRepository.GetWhereAsync(u =>
                u.PasswordState == PasswordState.Active && u.LastPasswordChangedAt != null && u.LastPasswordChangedAt < cutoff);
            foreach (var user in users)
                user.PasswordState = PasswordState.Expired;
            // Commit runs even when nothing matched; the count returned comes from the list, not
            // from the rows saved.
            await _unitOfWork.Commit();
            return users.Count;
        }
    }
}
