/*
 * Narrows and orders role queries from request parameters. RolesFilter adds a case-insensitive
 * substring test for each criterion given, and RolesSort orders the result. Both return the
 * IQueryable without running it, so more operators can be added before it executes.
 */
using Identity.Domain.Entities;

namespace Identity.Domain.Paging.Roles
{
    public class RolesParameters
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public string? SortBy { get; set; }
        public string? SortType { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
    }

    public static class RolesFilter
    {
        /// <summary>
        /// Blank or whitespace criteria are skipped, and a role with a null field is dropped only
        /// when that field is filtered. Example: Name "adm" keeps "Admin" and "SysAdmin" but not
        /// "Viewer".
        /// </summary>
        public static IQueryable<Role> Filter(IQueryable<Role> query, RolesParameters parameters)
        {
            if (!string.IsNullOrWhiteSpace(parameters.Name))
                query = query.Where(r => r.Name != null && r.Name.Contains(parameters.Name, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrWhiteSpace(parameters.Description))
                query = query.Where(r => r.Description != null && r.Description.Contains(parameters.Description, StringComparison.OrdinalIgnoreCase));
            return query;
        }
    }

    public static class RoleSort
    {
        /// <summary>
        /// Nested inside RoleSort, so callers reach it as RoleSort.RolesSort.Sort.
        /// </summary>
        public static class RolesSort
        {
            /// <summary>
            /// Sorts by "name" or "description", descending when sortType is "desc"; anything else
            /// keeps the order.
            /// </summary>
            public static IQueryable<Role> Sort(IQueryable<Role> query, string? sortBy, string? sortType)
            {
                // A null sortType, or any value other than "desc" in any case, gives ascending
                // order.
                bool descending = string.Equals(sortType, "desc", StringComparison.OrdinalIgnoreCase);
                // sortBy is lower-cased first, so "Description" with sortType "DESC" orders by
                // description descending. A null sortBy reaches the discard arm.
                return sortBy?.ToLower() switch
                {
                    "name" => descending ? query.OrderByDescending(r => r.Name) : query.OrderBy(r => r.Name),
                    "description" => descending ? query.OrderByDescending(r => r.Description) : query.OrderBy(r => r.Description),
                    _ => query
                };
            }
        }
    }
}
