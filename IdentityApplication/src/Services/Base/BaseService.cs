/*
 * Abstract base that holds the dependencies shared by application services: the Identity user
 * manager, JWT settings, unit of work, token handler and localization service. Derived services
 * pass them through this constructor and read them as protected read-only fields, assigned once
 * and not replaced.
 */
using System.Transactions;
using Identity.Application.Localization;
using Identity.Common.IServices;
using Identity.Common.Settings;
using Identity.Domain.Entities;
using Identity.Infrastructure.UnitOfWork;
using Microsoft.AspNetCore.Identity;

namespace Identity.Application.Services.Base
{
    abstract class BaseService
    {
        protected readonly UserManager<User> _userManager;
        protected readonly JWTSettings JWTSettings;
        protected readonly IUnitOfWork UnitOfWork;
        protected readonly ITokenHandler TokenHandler;
        protected readonly ILocalizationService LocalizationService;

        public BaseService(UserManager<User> userManager, JWTSettings jWTSettings, IUnitOfWork unitOfWork, ITokenHandler tokenHandler, ILocalizationService localizationService)
        {
            _userManager = userManager;
            JWTSettings = jWTSettings;
            UnitOfWork = unitOfWork;
            TokenHandler = tokenHandler;
            LocalizationService = localizationService;
        }
    }
}
