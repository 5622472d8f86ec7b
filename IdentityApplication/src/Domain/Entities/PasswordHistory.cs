/*
 * One earlier password hash of a user. The repository lists these newest first by CreatedDate,
 * then by Id.
 */
namespace Identity.Domain.Entities
{
    public class PasswordHistory
    {
        public int Id { get; set; }
        public string UserId { get; set; }
        public string PasswordHash { get; set; }
        public DateTime CreatedDate { get; set; }
    }
}
