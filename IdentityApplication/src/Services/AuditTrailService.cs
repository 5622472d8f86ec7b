/*
 * Records and reads audit events. Both add methods read AuditTrail.Enabled on every call and
 * return without doing anything when it is false; records are only added to the unit of work's
 * repository and no save is issued here. Reads resolve the caller from the token, pass an admin
 * flag to the repository query and map each audit to a DTO with readable permission names.
 */
using Application.Utilities;
using Microsoft.AspNetCore.Identity;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Identity.Application.Dto;
using Identity.Application.HelperServices;
using Identity.Application.IServices;
using Identity.Application.Localization;
using Identity.Application.Services.Base;
using Identity.Common.Settings;
using Identity.Domain.Entities;
using Identity.Domain.Enum;
using Identity.Domain.Paging;
using Identity.Common.Enum;
using Identity.Common.IServices;
using Identity.Infrastructure.UnitOfWork;
using System.Linq;
using Identity.Common.Configuration;
using Identity.Domain.Paging.AuditTrailPaging;
using Identity.Domain.Paging.Shared;

namespace Identity.Application.Services
{
    internal class AuditTrailService : BaseService, IAuditTrailService
    {
        private readonly IAppConfigurationProvider _config;
        public AuditTrailService(UserManager<User> userManager,
            JWTSettings jWTSettings,
            IUnitOfWork unitOfWork,
            ITokenHandler tokenInfoReader,
            ICacheHandler cacheHandler,
            ILocalizationService localizationService,
            RootSettings rootSettings,
            IAppConfigurationProvider configuration) : base(userManager, jWTSettings, unitOfWork, tokenInfoReader, localizationService)
        {
            _config = configuration;
        }

        public void AddAuditTrail(AuditEventType eventType, string userId, string actor, string tenantId, string metaData)
        {
            // Get throws InvalidOperationException until the provider is loaded, so auditing
            // before startup configuration completes fails instead of being skipped.
            var enabled = _config.Get(AppConfigKey.AuditTrail.Enabled);
            if (!enabled)
                return;

            var newAudit = new AuditTrail()
            {
                TenantId = tenantId,
                UserId = userId,
                EventTime = DateTime.UtcNow,
                TypeOfEvent = eventType,
                Actor = actor,
                MetaDataJson = metaData
            };
            UnitOfWork.AuditTrailRepository.Add(newAudit);
        }

        public void AddBulkAuditTrail(List<AuditTrail> audits)
        {
            var enabled = _config.Get(AppConfigKey.AuditTrail.Enabled);
            if (!enabled)
                return;

            UnitOfWork.AuditTrailRepository.AddBulk(audits);
        }

        public async Task<Result<PageList<AuditTrailResponseDto>>> GetAuditTrails(AuditTrailparameter auditParameter, string from, string to)
        {
            // Dates are read in the invariant culture. Null or malformed input gives a failed Result.
            if (!DateTime.TryParse(from, CultureInfo.InvariantCulture, DateTimeStyles.None, out var fromDate)
                || !DateTime.TryParse(to, CultureInfo.InvariantCulture, DateTimeStyles.None, out var toDate))
                return Result.UnprocessableEntity("Invalid date filter");
            // The parsed dates overwrite the caller's parameter object, which then goes to the
            // repository query.
            auditParameter.FromDate = fromDate;
            auditParameter.ToDate = toDate;

            // The user comes from the current token's id, not from the request parameters.
            var user = await UnitOfWork.UserRepository.GetByUserId(TokenHandler.UserId);
            if (user == null)
            {
                return Result.UnprocessableEntity("User not Found");
            }

            var isAdmin = await IsUserHasPermission(user.UserName, PermissionsEnum.SecureSupervisor); //only admin has this permission
            var auditsPageList = UnitOfWork.AuditTrailRepository.GetAudits(user.Id, user.UserName, auditParameter, isAdmin);

            var permissions = await UnitOfWork.PermissionRepository.GetAllAsync();
            // Grouping by Name and keeping the first entry stops duplicate names from making
            // ToDictionary throw. Example: EnNormalizedName "View Users" with Category "Users"
            // gives "View Users - Users"; an empty Category gives "View Users"; an empty
            // EnNormalizedName gives the raw Name.
            var permissionLookup = permissions
                .GroupBy(p => p.Name)
                .Select(g => g.First())
                .ToDictionary(
                    p => p.Name,
                    p => !string.IsNullOrEmpty(p.EnNormalizedName)
                        ? p.EnNormalizedName + (string.IsNullOrEmpty(p.Category) ? "" : " - " + p.Category)
                        : p.Name
                );

            var auditResponse = auditsPageList.Select
                (userAudit => new AuditTrailResponseDto(userAudit, permissionLookup)).
                ToList();

            // Paging metadata is copied from the repository result, so totals and position match
            // the underlying query.
            var responsePageList = new PageList<AuditTrailResponseDto>(auditResponse
                , auditsPageList.TotalCount
                , auditsPageList.CurrentPage
                , auditsPageList.PageSize);

            return Result.Ok(responsePageList);
        }

        public List<object> GetAuditEventTypes()
        {
            List<object> list = new();

            // Each value becomes an anonymous {Id, Name} object holding its integer and its
            // localized name, in Enum.GetValues order, which sorts by underlying value.
            var eventTypes = Enum.GetValues(typeof(AuditEventType));
            foreach (var val in eventTypes)
            {
                var selectedItem = new
                {
                    Id = (int)val,
                    Name = ResourceFileHelper.GetAuditTrailEventType((AuditEventType)val)
                };
                list.Add(selectedItem);
            }

            return list;
        }

        /// <summary>
        /// Loads the user by name with roles and their permissions, then returns true if any role
        /// holds a permission whose Name equals the enum member's name; an unknown user gives
        /// false.
        /// </summary>
        private async Task<bool> IsUserHasPermission(string userName, PermissionsEnum permission)
        {
            var user = await UnitOfWork.UserRepository.GetByUserName(userName, "Roles;Roles.Permissions");
            if (user != null)
            {
                var matchingPermission = user.Roles.SelectMany(r => r.Permissions).ToList().Where(p => p.Name == permission.ToString()).FirstOrDefault();
                if (matchingPermission != null)
                    return true;
            }
            return false;
        }

    }
}
