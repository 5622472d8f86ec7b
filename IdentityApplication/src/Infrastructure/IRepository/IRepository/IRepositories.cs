using Identity.Domain.Entities;
using Identity.Domain.Paging.AuditTrailPaging;
using Identity.Domain.Paging.Shared;
using Identity.Infrastructure.IRepository.Base;

namespace Identity.Infrastructure.IRepository.IRepository
{
    public interface IUserRepository : IBaseRepository<User>
    {
        Task<User?> GetByUserId(string userId, string? includeProperties = null);
        Task<User?> GetByUserName(string userName, string? includeProperties = null);
        /// <summary>
        /// The user holding the superadmin permission, the first registered where several do.
        /// </summary>
        Task<User?> GetSuperAdmin(string? includeProperties = null);
        IQueryable<User> GetUsersByOwnerId(string ownerId);
        Task<List<User>> GetUsersByPermissionAndTenantId(string permission, string tenantId);
        Task<bool> IsEmailExists(string email);
        Task<bool> IsUserNameExists(string userName);
        Task<bool> CheckIfEmailExistsForAnotherUser(string email, string userName);
        Task<List<User>> GetAllUsers(List<string> userIds);
        Task<List<User>> GetByRoleIds(List<string> roleIds);
        Task<List<User>> SearchUsersByUserName(string userName);
    }

    public interface ITenantRepository : IBaseRepository<Tenant>
    {
        Task<Tenant?> GetByTenantId(string tenantId, string? includeProperties = null);
        Task<List<Tenant>> GetByTenantIds(List<string> tenantIds, string? includeProperties = null);
        /// <summary>
        /// The tenants, with their roles, where the user holds a role with the UserManagement
        /// permission.
        /// </summary>
        Task<List<Tenant>> GetUnderUserManagement(string userId, string? includeProperties = null);
        /// <summary>
        /// Whether another tenant than tenantId carries the name.
        /// </summary>
        Task<bool> IsTenantNameExist(string name, string? tenantId = null);
        Task<bool> IsTenantExist(string tenantId);
    }

    public interface IOwnerRepository : IBaseRepository<Owner>
    {
        Task<Owner?> GetByTenantId(string tenantId);
        Task<Owner?> GetById(string ownerId);
        Task<bool> IsOwnerExistAndActive(string ownerId);
    }

    public interface IRoleRepository : IBaseRepository<Role>
    {
        Task<Role?> GetByRoleId(string roleId, string? includeProperties = null);
        Task<List<Role>> GetByTenantId(string tenantId, string? includeProperties = null);
        Task<List<Role>> GetRolesByIdList(List<string> roleIds);
        Task<List<Role>> GetRolesUnderTenantIds(List<string> tenantIds, string? includeProperties = null);
        Task<bool> IsThereAnotherRoleWithTheSameNameExist(string roleId, string name, string tenantId);
    }

    public interface IPermissionRepository : IBaseRepository<Permission>
    {
        Task<bool> CheckIfNameExists(string name);
        Task<List<Permission>> GetByIdList(List<int> permissionIds);
        /// <summary>
        /// The permissions that roles are edited with: those marked IsView.
        /// </summary>
        Task<List<Permission>> GetValidPermissions();
        void UpdateList(List<Permission> permissions);
    }

    public interface IPasswordHistoryRepository : IBaseRepository<PasswordHistory>
    {
        void AddAsyn(PasswordHistory passwordHistory);
        /// <summary>
        /// Newest first.
        /// </summary>
        Task<List<PasswordHistory>> GetPasswordHistoriesByUserId(string userId);
        void RemoveRange(List<PasswordHistory> passwordHistories);
    }

    public interface IAuditTrailRepository : IBaseRepository<AuditTrail>
    {
        void Add(AuditTrail auditTrail);
        void AddBulk(List<AuditTrail> auditTrails);
        /// <summary>
        /// The events between the parameter's dates, newest first: all of them for an admin,
        /// otherwise those about the user or done by the user.
        /// </summary>
        PageList<AuditTrail> GetAudits(string userId, string userName, AuditTrailparameter parameter, bool isAdmin);
    }

    public interface IApiSecretRepository : IBaseRepository<ApiSecret>
    {
    }

    public interface IAppConfigurationRepository : IBaseRepository<AppConfiguration>
    {
        Task<bool> ExistsAsync(string key);
        Task InsertAsync(AppConfiguration configuration);
    }

    /// <summary>
    /// Writes tenant settings to the configuration database.
    /// </summary>
    public interface IConfigrationProviderSettingRepository
    {
        Task AddRange(List<ConfigrationProviderSetting> settings, string tenantId);
    }
}
