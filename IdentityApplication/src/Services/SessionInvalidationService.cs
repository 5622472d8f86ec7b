/*
 * Ends the current sessions of the given users by renewing each user's security stamp and removing
 * that user's cache entry.
 */
using Identity.Application.IServices;
using Identity.Common.IServices;
using Identity.Domain.Entities;
using Microsoft.AspNetCore.Identity;

namespace Identity.Application.Services
{
    /// <summary>
    /// Rotates each user's security stamp and drops the user's cache entry.
    /// </summary>
    internal class SessionInvalidationService : ISessionInvalidationService
    {
        private readonly UserManager<User> _userManager;
        private readonly ICacheHandler _cacheHandler;

        public SessionInvalidationService(UserManager<User> userManager, ICacheHandler cacheHandler)
        {
            _userManager = userManager;
            _cacheHandler = cacheHandler;
        }

        public async Task InvalidateUsersAsync(List<string> userIds)
        {
            // Distinct keeps a repeated id from having its stamp renewed twice.
            foreach (var userId in userIds.Distinct())
            {
                var user = await _userManager.FindByIdAsync(userId);
                if (user != null)
                    await _userManager.UpdateSecurityStampAsync(user);
                // Runs even when no user is found, so a cache entry for an unknown id is still
                // removed.
                _cacheHandler.Remove(userId);
            }
        }
    }
}
