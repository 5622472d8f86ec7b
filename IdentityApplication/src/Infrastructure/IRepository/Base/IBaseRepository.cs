using System.Linq.Expressions;

namespace Identity.Infrastructure.IRepository.Base
{
    /// <summary>
    /// includeProperties is a ';'-separated list of dotted paths, such as
    /// "Roles.Tenant;Roles.Permissions".
    /// </summary>
    public interface IBaseRepository<T> where T : class
    {
        void CreateAsyn(T entityT);
        void Update(T entityT);
        Task<List<T>> GetAllAsync(string? includeProperties = null);
        Task<List<T>> GetWhereAsync(Expression<Func<T, bool>> predicate, string? includeProperties = null);
        Task<T?> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate, string? includeProperties = null);
    }
}
