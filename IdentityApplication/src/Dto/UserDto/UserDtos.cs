/*
 * Bodies for creating, updating, listing and checking users. UserCreationDto can trim its own text
 * fields, and the detail response nests UserResponseDto with RoleDto entries from the UserDtos
 * namespace.
 */
namespace Identity.Application.Dto.UserDto
{
    public class UserCreationDto
    {
        public string FullName { get; set; }
        public string Email { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public List<string> RolesIds { get; set; } = new();

        /// <summary>
        /// Password is left untouched, so spaces around it stay part of it, and null fields stay
        /// null. Example: UserName " admin1 " becomes "admin1".
        /// </summary>
        public void Trim()
        {
            FullName = FullName?.Trim();
            Email = Email?.Trim();
            UserName = UserName?.Trim();
        }
    }

    public class UserUpdateDto
    {
        public string? FullName { get; set; }
        public string Email { get; set; }
        public List<string> RolesIds { get; set; } = new();
    }

    public class UserResponseDto
    {
        public string? UserId { get; set; }
        public string? UserName { get; set; }
        public string? Fullname { get; set; }
        public string? Email { get; set; }
        /// <summary>
        /// The registration date is sent as text, not as a DateTime.
        /// </summary>
        public string? RegisterationDate { get; set; }
        public bool isActive { get; set; }
        public bool IsLocked { get; set; }
    }

    public class UserDetailsResponseDto
    {
        public UserResponseDto UserInfo { get; set; }
        /// <summary>
        /// RoleDto lives in the UserDtos namespace, not this UserDto one, hence the qualified name.
        /// </summary>
        public List<UserDtos.RoleDto> Roles { get; set; } = new();
    }

    public class UsersCheckRequestDto
    {
        public List<string> UserIds { get; set; } = new();
    }
}
