using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.DataObjects
{
    /// <summary>
    /// In-memory table for HawkDataContextFake: an ITableWrapper&lt;T&gt; over a List&lt;T&gt;.
    /// Queries run as LINQ to Objects over the list; InsertOnSubmit / DeleteOnSubmit change the
    /// list at once (the fake context's SubmitChanges does nothing); Attach is a no-op.
    /// </summary>
    public class TableFake<TEntity> : ITableWrapper<TEntity> where TEntity : class
    {
        private readonly List<TEntity> _list;
        private readonly IQueryable<TEntity> _queryable;

        public TableFake(List<TEntity> list)
        {
            // The backing list is required; the table never owns a copy of it.
            _list = list ?? throw new ArgumentNullException(nameof(list));
            // EnumerableQuery over the same list evaluates at execution time, so queries see later
            // inserts and deletes.
            _queryable = _list.AsQueryable();
        }

        /// <summary>
        /// Exposes the backing list itself; tests can seed or inspect rows through it.
        /// </summary>
        public List<TEntity> List => _list;

        #region IQueryable / IQueryProvider
        public Type ElementType => typeof(TEntity);
        public Expression Expression => _queryable.Expression;
        public IQueryProvider Provider => _queryable.Provider;
        public IQueryable CreateQuery(Expression expression) => _queryable.Provider.CreateQuery(expression);
        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => _queryable.Provider.CreateQuery<TElement>(expression);
        public object Execute(Expression expression) => _queryable.Provider.Execute(expression);
        public TResult Execute<TResult>(Expression expression) => _queryable.Provider.Execute<TResult>(expression);
        /// <summary>
        /// Changing the list while this enumeration runs throws, as List&lt;T&gt; enumerators do.
        /// </summary>
        public IEnumerator<TEntity> GetEnumerator() => _list.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => _list.GetEnumerator();
        #endregion

        #region ITable / ITable<TEntity>
        /// <summary>
        /// No DataContext exists behind the fake, so callers reading Context get null.
        /// </summary>
        public DataContext Context => null;
        public bool IsReadOnly => false;
        public void InsertOnSubmit(TEntity entity) => _list.Add(entity);
        /// <summary>
        /// An entity of another type throws InvalidCastException.
        /// </summary>
        public void InsertOnSubmit(object entity) => _list.Add((TEntity)entity);
        public void InsertAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity => _list.AddRange(entities.Cast<TEntity>());
        public void InsertAllOnSubmit(IEnumerable entities) => _list.AddRange(entities.Cast<TEntity>());
        /// <summary>
        /// Removes the first element equal to the entity, and does nothing if none matches.
        /// </summary>
        public void DeleteOnSubmit(TEntity entity) => _list.Remove(entity);
        public void DeleteOnSubmit(object entity) => _list.Remove((TEntity)entity);
        /// <summary>
        /// The snapshot lets callers pass this table or a query over it without the list changing
        /// under its own enumeration.
        /// </summary>
        public void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity { foreach (var e in entities.ToList()) _list.Remove(e); }
        public void DeleteAllOnSubmit(IEnumerable entities) { foreach (var e in entities.Cast<TEntity>().ToList()) _list.Remove(e); }
        public void Attach(TEntity entity) { }
        public void Attach(TEntity entity, bool asModified) { }
        public void Attach(TEntity entity, TEntity original) { }
        public void Attach(object entity) { }
        public void Attach(object entity, bool asModified) { }
        public void Attach(object entity, object original) { }
        public void AttachAll<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity { }
        public void AttachAll<TSubEntity>(IEnumerable<TSubEntity> entities, bool asModified) where TSubEntity : TEntity { }
        public void AttachAll(IEnumerable entities) { }
        public void AttachAll(IEnumerable entities, bool asModified) { }
        /// <summary>
        /// No change tracking: every entity reports no modified members and no original state.
        /// </summary>
        public ModifiedMemberInfo[] GetModifiedMembers(TEntity entity) => new ModifiedMemberInfo[0];
        public ModifiedMemberInfo[] GetModifiedMembers(object entity) => new ModifiedMemberInfo[0];
        public TEntity GetOriginalEntityState(TEntity entity) => null;
        public object GetOriginalEntityState(object entity) => null;
        #endregion

        #region IListSource
        public bool ContainsListCollection => false;
        public IList GetList() => _list;
        /// <summary>
        /// BindingList wraps the list rather than copying it, so edits through it reach the table.
        /// </summary>
        public IBindingList GetNewBindingList() => new BindingList<TEntity>(_list);
        #endregion

        public override string ToString() => "TableFake<" + typeof(TEntity).Name + ">(" + _list.Count + ")";
    }
}
