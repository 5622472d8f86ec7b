/*
 * Concrete repositories for users, tenants, owners, roles, permissions, password history, audit
 * events, API secrets and app settings, each built on BaseRepository and its include-path helper.
 * One more repository writes tenant provider settings through a raw MySQL connection. The EF-based
 * ones stage changes in the shared AppDbContext and leave saving to the caller, except
 * AppConfigurationRepository.InsertAsync, which saves at once. Queries stay IQueryable and run in
 * the database when awaited. Id-list parameters become Contains filters.
 */
using Identity.Common.Enum;
using Identity.Domain.Entities;
using Identity.Domain.Paging.AuditTrailPaging;
using Identity.Domain.Paging.Shared;
using Identity.Infrastructure.Context;
using Identity.Infrastructure.Factory;
using Identity.Infrastructure.IRepository.IRepository;
using Identity.Infrastructure.Repository.Base;
using Microsoft.EntityFrameworkCore;

namespace Identity.Infrastructure.Repository.Repository
{
    public class UserRepository : BaseRepository<User>, IUserRepository
    {
        public UserRepository(AppDbContext context) : base(context) { }

        public Task<User?> GetByUserId(string userId, string? includeProperties = null) =>
            Query(includeProperties).FirstOrDefaultAsync(u => u.Id == userId);

        /// <summary>
        /// Matches UserName exactly as stored, unlike IsUserNameExists, which compares the
        /// upper-cased normalized name.
        /// </summary>
        public Task<User?> GetByUserName(string userName, string? includeProperties = null) =>
            Query(includeProperties).FirstOrDefaultAsync(u => u.UserName == userName);

        /// <summary>
        /// The earliest-registered user holding any role that grants the superadmin permission.
        /// With several such users the oldest registration wins, and null comes back when there is
        /// none.
        /// </summary>
        public Task<User?> GetSuperAdmin(string? includeProperties = null) =>
            Query(includeProperties).Where(u => u.Roles.Any(r => r.Permissions.Any(p => p.Name == nameof(PermissionsEnum.superadmin))))
                .OrderBy(u => u.RegistrationDate).FirstOrDefaultAsync();

        /// <summary>
        /// Returns an unexecuted query, so paging or more filters can be added before it runs.
        /// </summary>
        public IQueryable<User> GetUsersByOwnerId(string ownerId) => DbSet.Where(u => u.OwnerId == ownerId);

        /// <summary>
        /// A user matches only if a single role both belongs to tenantId and grants the permission.
        /// A tenant role plus the permission on another tenant's role is not enough.
        /// </summary>
        public Task<List<User>> GetUsersByPermissionAndTenantId(string permission, string tenantId) =>
            DbSet.Where(u => u.Roles.Any(r => r.TenantId == tenantId && r.Permissions.Any(p => p.Name == permission))).ToListAsync();

        /// <summary>
        /// Compares with NormalizedEmail, which Identity's default normalizer stores upper-cased
        /// with the invariant culture, so letter case in the input does not matter.
        /// </summary>
        public Task<bool> IsEmailExists(string email)
        {
            var normalized = email.ToUpperInvariant();
            return DbSet.AnyAsync(u => u.NormalizedEmail == normalized);
        }

        /// <summary>
        /// Same normalized comparison, so "ann" finds a stored "Ann".
        /// </summary>
        public Task<bool> IsUserNameExists(string userName)
        {
            var normalized = userName.ToUpperInvariant();
            return DbSet.AnyAsync(u => u.NormalizedUserName == normalized);
        }

        /// <summary>
        /// True only when a user with a different normalized user name has this email. The user's
        /// own record is excluded, so keeping an unchanged email passes.
        /// </summary>
        public Task<bool> CheckIfEmailExistsForAnotherUser(string email, string userName)
        {
            var normalizedEmail = email.ToUpperInvariant();
            var normalizedUserName = userName.ToUpperInvariant();
            return DbSet.AnyAsync(u => u.NormalizedEmail == normalizedEmail && u.NormalizedUserName != normalizedUserName);
        }

        /// <summary>
        /// An empty id list returns an empty list, and ids with no user are simply absent.
        /// </summary>
        public Task<List<User>> GetAllUsers(List<string> userIds) => DbSet.Where(u => userIds.Contains(u.Id)).ToListAsync();

        /// <summary>
        /// Users holding at least one listed role, each returned once even when several roles
        /// match.
        /// </summary>
        public Task<List<User>> GetByRoleIds(List<string> roleIds) =>
            DbSet.Where(u => u.Roles.Any(r => roleIds.Contains(r.Id))).ToListAsync();

        /// <summary>
        /// A substring match, so "an" returns every user whose name contains it.
        /// </summary>
        public Task<List<User>> SearchUsersByUserName(string userName) =>
            DbSet.Where(u => u.UserName!.Contains(userName)).ToListAsync();
    }

    public class TenantRepository : BaseRepository<Tenant>, ITenantRepository
    {
        public TenantRepository(AppDbContext context) : base(context) { }

        public Task<Tenant?> GetByTenantId(string tenantId, string? includeProperties = null) =>
            Query(includeProperties).FirstOrDefaultAsync(t => t.Id == tenantId);

        public Task<List<Tenant>> GetByTenantIds(List<string> tenantIds, string? includeProperties = null) =>
            Query(includeProperties).Where(t => tenantIds.Contains(t.Id)).ToListAsync();

        /// <summary>
        /// Tenants where the user holds a role of that tenant granting UserManagement. Roles is
        /// always included on top of includeProperties, and the loaded Roles are all of the
        /// tenant's roles, not only the matching one.
        /// </summary>
        public Task<List<Tenant>> GetUnderUserManagement(string userId, string? includeProperties = null) =>
            Query(includeProperties).Include(t => t.Roles)
                .Where(t => t.Roles.Any(r => r.Users.Any(u => u.Id == userId)
                    && r.Permissions.Any(p => p.Name == nameof(PermissionsEnum.UserManagement))))
                .ToListAsync();

        /// <summary>
        /// When tenantId is given, that tenant is skipped, so keeping a tenant's current name is
        /// not a clash; with null, every tenant counts.
        /// </summary>
        public Task<bool> IsTenantNameExist(string name, string? tenantId = null) =>
            DbSet.AnyAsync(t => t.Name == name && (tenantId == null || t.Id != tenantId));

        public Task<bool> IsTenantExist(string tenantId) => DbSet.AnyAsync(t => t.Id == tenantId);
    }

    public class OwnerRepository : BaseRepository<Owner>, IOwnerRepository
    {
        public OwnerRepository(AppDbContext context) : base(context) { }

        /// <summary>
        /// Goes through the tenant's Owner navigation, giving null when the tenant is missing or
        /// has no owner.
        /// </summary>
        public Task<Owner?> GetByTenantId(string tenantId) =>
            Context.Tenants.Where(t => t.Id == tenantId).Select(t => t.Owner).FirstOrDefaultAsync();

        public Task<Owner?> GetById(string ownerId) => DbSet.FirstOrDefaultAsync(o => o.Id == ownerId);

        /// <summary>
        /// False both when the owner does not exist and when it is inactive.
        /// </summary>
        public Task<bool> IsOwnerExistAndActive(string ownerId) => DbSet.AnyAsync(o => o.Id == ownerId && o.IsActive);
    }

    public class RoleRepository : BaseRepository<Role>, IRoleRepository
    {
        public RoleRepository(AppDbContext context) : base(context) { }

        public Task<Role?> GetByRoleId(string roleId, string? includeProperties = null) =>
            Query(includeProperties).FirstOrDefaultAsync(r => r.Id == roleId);

        public Task<List<Role>> GetByTenantId(string tenantId, string? includeProperties = null) =>
            Query(includeProperties).Where(r => r.TenantId == tenantId).ToListAsync();

        public Task<List<Role>> GetRolesByIdList(List<string> roleIds) => DbSet.Where(r => roleIds.Contains(r.Id)).ToListAsync();

        /// <summary>
        /// Roles of any listed tenant; the ! only quiets the compiler about the nullable TenantId.
        /// </summary>
        public Task<List<Role>> GetRolesUnderTenantIds(List<string> tenantIds, string? includeProperties = null) =>
            Query(includeProperties).Where(r => tenantIds.Contains(r.TenantId!)).ToListAsync();

        /// <summary>
        /// Role names must be unique within a tenant, and the role being edited is excluded. For a
        /// new role, an id not yet in the table makes every same-named role in that tenant count.
        /// </summary>
        public Task<bool> IsThereAnotherRoleWithTheSameNameExist(string roleId, string name, string tenantId) =>
            DbSet.AnyAsync(r => r.Id != roleId && r.Name == name && r.TenantId == tenantId);
    }

    public class PermissionRepository : BaseRepository<Permission>, IPermissionRepository
    {
        public PermissionRepository(AppDbContext context) : base(context) { }

        public Task<bool> CheckIfNameExists(string name) => DbSet.AnyAsync(p => p.Name == name);

        public Task<List<Permission>> GetByIdList(List<int> permissionIds) =>
            DbSet.Where(p => permissionIds.Contains(p.Id)).ToListAsync();

        /// <summary>
        /// Only permissions flagged IsView are returned.
        /// </summary>
        public Task<List<Permission>> GetValidPermissions() => DbSet.Where(p => p.IsView).ToListAsync();

        /// <summary>
        /// Marks every given permission as modified, all columns, to be written on the next save.
        /// </summary>
        public void UpdateList(List<Permission> permissions) => DbSet.UpdateRange(permissions);
    }

    public class PasswordHistoryRepository : BaseRepository<PasswordHistory>, IPasswordHistoryRepository
    {
        public PasswordHistoryRepository(AppDbContext context) : base(context) { }

        /// <summary>
        /// A synchronous add that stages the row for the next save.
        /// </summary>
        public void AddAsyn(PasswordHistory passwordHistory) => DbSet.Add(passwordHistory);

        /// <summary>
        /// Newest first, with Id breaking ties between equal CreatedDate values. Example: ids 4 and
        /// 7 with the same time come back as 7, then 4.
        /// </summary>
        public Task<List<PasswordHistory>> GetPasswordHistoriesByUserId(string userId) =>
            DbSet.Where(h => h.UserId == userId).OrderByDescending(h => h.CreatedDate).ThenByDescending(h => h.Id).ToListAsync();

        /// <summary>
        /// Marks the given rows as deleted; they are removed on the next save.
        /// </summary>
        public void RemoveRange(List<PasswordHistory> passwordHistories) => DbSet.RemoveRange(passwordHistories);
    }

    public class AuditTrailRepository : BaseRepository<AuditTrail>, IAuditTrailRepository
    {
        public AuditTrailRepository(AppDbContext context) : base(context) { }

        public void Add(AuditTrail auditTrail) => DbSet.Add(auditTrail);

        public void AddBulk(List<AuditTrail> auditTrails) => DbSet.AddRange(auditTrails);

        /// <summary>
        /// Both date bounds are inclusive. Admins see every event in the range, while others see
        /// only events about themselves (UserId) or done by them (Actor equal to userName). Rows
        /// run newest first with Id breaking ties. A page number or size of zero or less falls back
        /// to 1 and 10, so PageNumber 0 with PageSize -5 gives the first 10 rows.
        /// </summary>
        public PageList<AuditTrail> GetAudits(string userId, string userName, AuditTrailparameter parameter, bool isAdmin)
        {
            var query = DbSet.Where(a => a.EventTime >= parameter.FromDate && a.EventTime <= parameter.ToDate);
            if (!isAdmin)
                query = query.Where(a => a.UserId == userId || a.Actor == userName);
            query = query.OrderByDescending(a => a.EventTime).ThenByDescending(a => a.Id);
            return PageList<AuditTrail>.ToPageList(query,
                parameter.PageNumber > 0 ? parameter.PageNumber : 1,
                parameter.PageSize > 0 ? parameter.PageSize : 10);
        }
    }

    /// <summary>
    /// Adds nothing to BaseRepository; all access goes through its generic methods.
    /// </summary>
    public class ApiSecretRepository : BaseRepository<ApiSecret>, IApiSecretRepository
    {
        public ApiSecretRepository(AppDbContext context) : base(context) { }
    }

    public class AppConfigurationRepository : BaseRepository<AppConfiguration>, IAppConfigurationRepository
    {
        public AppConfigurationRepository(AppDbContext context) : base(context) { }

        /// <summary>
        /// Key is the primary key, so this tells whether an insert would collide.
        /// </summary>
        public Task<bool> ExistsAsync(string key) => DbSet.AnyAsync(c => c.Key == key);

        /// <summary>
        /// Unlike the other repositories, this saves at once, which also writes any other pending
        /// changes tracked by the same context. An existing Key makes the insert fail, because Key
        /// is the primary key.
        /// </summary>
        public async Task InsertAsync(AppConfiguration configuration)
        {
            DbSet.Add(configuration);
            await Context.SaveChangesAsync();
        }
    }

    /// <summary>
    /// Writes tenant provider settings with plain SQL on its own connection, outside AppDbContext,
    /// so these inserts are never part of an EF save.
    /// </summary>
    public class ConfigrationProviderSettingRepository : IConfigrationProviderSettingRepository
    {
        private readonly IConnectionFactoryConfigration _connectionFactory;

        public ConfigrationProviderSettingRepository(IConnectionFactoryConfigration connectionFactory)
        {
            _connectionFactory = connectionFactory;
        }

        /// <summary>
        /// Opens one connection for the whole batch and runs one INSERT per setting with no
        /// transaction, so a failure midway leaves the earlier rows stored. An empty list opens and
        /// closes the connection without writing.
        /// </summary>
        public async Task AddRange(List<ConfigrationProviderSetting> settings, string tenantId)
        {
            await using var connection = _connectionFactory.CreateConnection();
            await connection.OpenAsync();
            foreach (var setting in settings)
            {
                await using var command = connection.CreateCommand();
                // Key is back-quoted because KEY is a reserved word in MySQL.
                command.CommandText = "INSERT INTO ConfigurationProviderSettings (TenantId, Provider, Section, `Key`, Value, Scope) " +
                                      "VALUES (@TenantId, @Provider, @Section, @Key, @Value, @Scope)";
                // Every value is bound as a parameter, and tenantId is the same for every row of
                // the batch.
                AddParameter(command, "@TenantId", tenantId);
                AddParameter(command, "@Provider", setting.Provider);
                AddParameter(command, "@Section", setting.Section);
                AddParameter(command, "@Key", setting.Key);
                AddParameter(command, "@Value", setting.Value);
                AddParameter(command, "@Scope", setting.Scope);
                await command.ExecuteNonQueryAsync();
            }
        }

        private static void AddParameter(System.Data.Common.DbCommand command, string name, object? value)
        {
            var parameter = command.CreateParameter();
            parameter.ParameterName = name;
            // Null becomes DBNull.Value because ADO.NET treats a null parameter value as not
            // supplied rather than as SQL NULL.
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }
    }
}
