/*
 * Declares a generic data-access contract for one entity type T: add one or many, find by
 * predicate, list by an integer id, remove one or many, and update. Update returns an int whose
 * meaning is left to each implementation.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Dorvetec.Trinethra.Data;
using Dorvetec.Trinethra.Util;

namespace Dorvetec.Trinethra.Repositories
{
    public interface IRepository<T>
    {
        T Add(T model);

        void AddRange(IEnumerable<T> entities);

        /// <summary>
        /// The predicate is an expression tree rather than a delegate, so an implementation can
        /// inspect or translate it instead of only running it.
        /// </summary>
        IEnumerable<T> Find(Expression<Func<T, bool>> predicate);

        IEnumerable<T> GetAll(int id);

        void Remove(T entity);

        void RemoveRange(IEnumerable<T> entities);

        int Update(T model);
    }
}
