/*
 * Narrows and orders user queries from request parameters. UsersFilter adds one Where clause per
 * supplied criterion and UsersSort orders the result. Both return the IQueryable for further
 * operators before it runs. The text filters call Contains with no StringComparison argument,
 * unlike RolesFilter.
 */
using Identity.Domain.Entities;

namespace Identity.Domain.Paging.UsersPaging
{
    public class UsersParamter
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string? SortBy { get; set; }
        public string? SortType { get; set; }
        public string? UserName { get; set; }
        public string? FullName { get; set; }
        public string? Email { get; set; }
        /// <summary>
        /// Null leaves activity unfiltered. True or false keeps only users whose IsActive has that
        /// value.
        /// </summary>
        public bool? IsActive { get; set; }
    }

    public static class UsersFilter
    {
        /// <summary>
        /// Criteria combine with AND, and blank strings are ignored. Example: UserName "jo" with
        /// IsActive false keeps only inactive users whose user name contains "jo".
        /// </summary>
        public static IQueryable<User> Filter(IQueryable<User> query, UsersParamter parameters)
        {
            if (!string.IsNullOrWhiteSpace(parameters.UserName))
                query = query.Where(u => u.UserName!.Contains(parameters.UserName));
            if (!string.IsNullOrWhiteSpace(parameters.FullName))
                query = query.Where(u => u.FullName!.Contains(parameters.FullName));
            if (!string.IsNullOrWhiteSpace(parameters.Email))
                query = query.Where(u => u.Email!.Contains(parameters.Email));
            if (parameters.IsActive.HasValue)
                query = query.Where(u => u.IsActive == parameters.IsActive.Value);
            return query;
        }
    }

    public static class UsersSort
    {
        /// <summary>
        /// Sorts by "username", "fullname", "email" or "registrationdate", descending when sortType
        /// is "desc"; anything else sorts by user name.
        /// </summary>
        public static IQueryable<User> Sort(IQueryable<User> query, string? sortBy, string? sortType)
        {
            // Any sortType other than "desc", compared case-insensitively, including null, sorts
            // ascending.
            bool descending = string.Equals(sortType, "desc", StringComparison.OrdinalIgnoreCase);
            // The key is compared lower-cased, so "RegistrationDate" with "DESC" puts the newest
            // registrations first. The default arm still honours the direction.
            return sortBy?.ToLower() switch
            {
                "fullname" => descending ? query.OrderByDescending(u => u.FullName) : query.OrderBy(u => u.FullName),
                "email" => descending ? query.OrderByDescending(u => u.Email) : query.OrderBy(u => u.Email),
                "registrationdate" => descending ? query.OrderByDescending(u => u.RegistrationDate) : query.OrderBy(u => u.RegistrationDate),
                _ => descending ? query.OrderByDescending(u => u.UserName) : query.OrderBy(u => u.UserName)
            };
        }
    }
}
