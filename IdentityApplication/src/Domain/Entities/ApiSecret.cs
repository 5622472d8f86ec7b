/*
 * Models an API secret kept only as a hash, with an active flag and creation and last-use times.
 * Its permissions are held through ApiSecretPermission join rows, and the NotMapped Permissions
 * list is built from those rows when read.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Identity.Domain.Entities
{
    public class ApiSecret
    {
        public Guid Id { get; set; }
        public string? Name { get; set; }
        public string HashedSecret { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? LastUsedAt { get; set; }
        public bool IsActive { get; set; }
        public List<ApiSecretPermission> ApiSecretPermissions { get; set; } = new();

        /// <summary>
        /// The permissions reached through ApiSecretPermissions; filled only when they are loaded
        /// with their Permission.
        /// </summary>
        [NotMapped]
        public List<Permission> Permissions => ApiSecretPermissions.Where(x => x.Permission != null).Select(x => x.Permission).ToList();
    }

    /// <summary>
    /// A join row between one secret and one permission. AppDbContext keys it on the ApiSecretId
    /// and PermissionId pair, so a secret cannot hold the same permission twice.
    /// </summary>
    public class ApiSecretPermission
    {
        public Guid ApiSecretId { get; set; }
        public int PermissionId { get; set; }
        public ApiSecret? ApiSecret { get; set; }
        public Permission? Permission { get; set; }
    }
}
