/*
 * Groups the identity repositories behind one interface with one save call. The UnitOfWork
 * constructor builds every repository except one over the same AppDbContext, so whatever those
 * repositories change is tracked by one context and written together when Commit is awaited. The
 * configuration-provider setting repository is built from the connection factory instead, so its
 * work does not go through that context or through Commit. Callers are expected to make their
 * changes through the repository properties first and then call Commit once.
 */
using Identity.Infrastructure.Context;
using Identity.Infrastructure.Factory;
using Identity.Infrastructure.IRepository.IRepository;
using Identity.Infrastructure.Repository.Repository;

namespace Identity.Infrastructure.UnitOfWork
{
    public interface IUnitOfWork
    {
        IUserRepository UserRepository { get; }
        ITenantRepository TenantRepository { get; }
        IOwnerRepository OwnerRepository { get; }
        IRoleRepository RoleRepository { get; }
        IPermissionRepository PermissionRepository { get; }
        IPasswordHistoryRepository PasswordHistoryRepository { get; }
        IAuditTrailRepository AuditTrailRepository { get; }
        IApiSecretRepository ApiSecretRepository { get; }
        IConfigrationProviderSettingRepository ConfigrationProviderSettingRepository { get; }

        /// <summary>
        /// Saves the context; returns the number of rows saved.
        /// </summary>
        Task<int> Commit();
    }

    /// <summary>
    /// Every repository works on the one AppDbContext given here.
    /// </summary>
    public class UnitOfWork : IUnitOfWork
    {
        /// <summary>
        /// The only context Commit saves, and the same instance the eight context-based
        /// repositories were given.
        /// </summary>
        private readonly AppDbContext _context;

        public UnitOfWork(AppDbContext context, IConnectionFactoryConfigration connectionFactory)
        {
            _context = context;
            UserRepository = new UserRepository(context);
            TenantRepository = new TenantRepository(context);
            OwnerRepository = new OwnerRepository(context);
            RoleRepository = new RoleRepository(context);
            PermissionRepository = new PermissionRepository(context);
            PasswordHistoryRepository = new PasswordHistoryRepository(context);
            AuditTrailRepository = new AuditTrailRepository(context);
            ApiSecretRepository = new ApiSecretRepository(context);
            // Built from the connection factory rather than the context, so Commit does not save
            // changes made through this repository.
            ConfigrationProviderSettingRepository = new ConfigrationProviderSettingRepository(connectionFactory);
        }

        public IUserRepository UserRepository { get; }
        public ITenantRepository TenantRepository { get; }
        public IOwnerRepository OwnerRepository { get; }
        public IRoleRepository RoleRepository { get; }
        public IPermissionRepository PermissionRepository { get; }
        public IPasswordHistoryRepository PasswordHistoryRepository { get; }
        public IAuditTrailRepository AuditTrailRepository { get; }
        public IApiSecretRepository ApiSecretRepository { get; }
        public IConfigrationProviderSettingRepository ConfigrationProviderSettingRepository { get; }

        /// <summary>
        /// Changes tracked through the context-based repositories stay unsaved until this is
        /// awaited.
        /// </summary>
        public Task<int> Commit() => _context.SaveChangesAsync();
    }
}
