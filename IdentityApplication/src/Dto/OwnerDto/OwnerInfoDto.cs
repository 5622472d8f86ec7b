/*
 * An owner id and name pair; either may be null.
 */
namespace Identity.Application.Dto.OwnerDto
{
    public class OwnerInfoDto
    {
        public string? OwnerId { get; set; }
        public string? OwnerName { get; set; }
    }
}
