/*
 * The Entity Framework Core context over the Identity user store and the service's own entities.
 * OnModelCreating declares what convention cannot infer: the user-role and role-permission
 * many-to-many links, the tenant-to-roles one-to-many, the tenant partner self-join, and keys for
 * entities without an Id.
 */
using Identity.Domain.Entities;
using Microsoft.AspNetCore.Identity.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;

namespace Identity.Infrastructure.Context
{
    /// <summary>
    /// Identity's user tables and the service's own entities. The schema is made with
    /// Database.EnsureCreated() at start.
    /// </summary>
    public class AppDbContext : IdentityUserContext<User>
    {
        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// The base IdentityUserContext defines no roles set, so this Roles for the service's own
        /// Role entity does not clash with it.
        /// </summary>
        public DbSet<Role> Roles { get; set; }
        public DbSet<Tenant> Tenants { get; set; }
        public DbSet<Owner> Owners { get; set; }
        public DbSet<Permission> Permissions { get; set; }
        public DbSet<PasswordHistory> PasswordHistories { get; set; }
        public DbSet<AuditTrail> AuditTrails { get; set; }
        public DbSet<ApiSecret> ApiSecrets { get; set; }
        public DbSet<ApiSecretPermission> ApiSecretPermissions { get; set; }
        public DbSet<AppConfiguration> AppConfigurations { get; set; }

        protected override void OnModelCreating(ModelBuilder builder)
        {
            // The base call comes first so Identity's user tables are configured before these
            // relations are added.
            base.OnModelCreating(builder);

            builder.Entity<User>().HasMany(u => u.Roles).WithMany(r => r.Users);
            builder.Entity<Role>().HasMany(r => r.Permissions).WithMany(p => p.Roles);
            builder.Entity<Tenant>().HasMany(t => t.Roles).WithOne(r => r.Tenant).HasForeignKey(r => r.TenantId);
            // Partners has no inverse navigation, so TenantPartners rows point one way. Tenant A
            // listing B does not make A a partner of B.
            builder.Entity<Tenant>().HasMany(t => t.Partners).WithMany().UsingEntity<Dictionary<string, object>>("TenantPartners",
                partner => partner.HasOne<Tenant>().WithMany().HasForeignKey("PartnerId"),
                tenant => tenant.HasOne<Tenant>().WithMany().HasForeignKey("TenantId"),
                join => join.HasKey("TenantId", "PartnerId"));
            // ApiSecretPermission has no Id property, so without this composite key EF would find
            // no primary key for it.
            builder.Entity<ApiSecretPermission>().HasKey(x => new { x.ApiSecretId, x.PermissionId });
            // AppConfiguration has no Id either, so Key is declared as its primary key.
            builder.Entity<AppConfiguration>().HasKey(x => x.Key);
        }
    }
}
