/*
 * A generic EF Core repository whose context and entity set are shared with the derived
 * repositories. Its add and update methods only stage changes in the context; nothing is written
 * until SaveChanges runs on that context. Repositories sharing one AppDbContext therefore commit
 * together.
 */
using System.Linq.Expressions;
using Identity.Infrastructure.Context;
using Identity.Infrastructure.IRepository.Base;
using Microsoft.EntityFrameworkCore;

namespace Identity.Infrastructure.Repository.Base
{
    public class BaseRepository<T> : IBaseRepository<T> where T : class
    {
        protected readonly AppDbContext Context;
        protected readonly DbSet<T> DbSet;

        public BaseRepository(AppDbContext context)
        {
            Context = context;
            DbSet = context.Set<T>();
        }

        /// <summary>
        /// includeProperties is a semicolon-separated list of navigation paths, with empty entries
        /// and surrounding spaces dropped. Example: "Roles; Roles.Permissions" adds
        /// Include("Roles") and Include("Roles.Permissions"), while null adds none.
        /// </summary>
        protected IQueryable<T> Query(string? includeProperties)
        {
            IQueryable<T> query = DbSet;
            foreach (var path in (includeProperties ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                query = query.Include(path);
            return query;
        }

        /// <summary>
        /// Stages the entity as Added; it is inserted on the next save.
        /// </summary>
        public void CreateAsyn(T entityT) => DbSet.Add(entityT);

        /// <summary>
        /// Marks the entity and its reachable graph for update on the next save.
        /// </summary>
        public void Update(T entityT) => DbSet.Update(entityT);

        public Task<List<T>> GetAllAsync(string? includeProperties = null) => Query(includeProperties).ToListAsync();

        public Task<List<T>> GetWhereAsync(Expression<Func<T, bool>> predicate, string? includeProperties = null) =>
            Query(includeProperties).Where(predicate).ToListAsync();

        public Task<T?> FirstOrDefaultAsync(Expression<Func<T, bool>> predicate, string? includeProperties = null) =>
            Query(includeProperties).FirstOrDefaultAsync(predicate);
    }
}
