using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Linq;
using System.Linq.Expressions;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Database
{
    /// <summary>
    /// ITableWrapper over a LINQ to SQL Table&lt;TEntity&gt;: every member is handed to the table.
    /// </summary>
    public class TableWrapper<TEntity> : ITableWrapper<TEntity> where TEntity : class
    {
        private readonly Table<TEntity> _table;

        public TableWrapper(Table<TEntity> table)
        {
            // A null table is rejected here, so every member can use _table without a check.
            _table = table ?? throw new ArgumentNullException(nameof(table));
        }

        /// <summary>
        /// This is the table's own provider; CreateQuery and Execute go straight to it.
        /// </summary>
        private IQueryProvider Provider => ((IQueryable)_table).Provider;
        private ITable Table => _table;

        // IQueryable / IEnumerable
        public Type ElementType => ((IQueryable)_table).ElementType;
        public Expression Expression => ((IQueryable)_table).Expression;
        /// <summary>
        /// The wrapper is its own provider, so LINQ operators applied to it call CreateQuery below,
        /// which hands them to the table's provider. The results are the table's queries, not
        /// wrappers.
        /// </summary>
        IQueryProvider IQueryable.Provider => this;
        public IEnumerator<TEntity> GetEnumerator() => ((IEnumerable<TEntity>)_table).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        // IQueryProvider
        public IQueryable CreateQuery(Expression expression) => Provider.CreateQuery(expression);
        public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => Provider.CreateQuery<TElement>(expression);
        public object Execute(Expression expression) => Provider.Execute(expression);
        public TResult Execute<TResult>(Expression expression) => Provider.Execute<TResult>(expression);

        // IListSource
        public bool ContainsListCollection => ((IListSource)_table).ContainsListCollection;
        public IList GetList() => ((IListSource)_table).GetList();

        // ITable
        public DataContext Context => _table.Context;
        public bool IsReadOnly => _table.IsReadOnly;
        /// <summary>
        /// The object-typed ITable members pass straight through, so any type checks on the entity
        /// are the table's.
        /// </summary>
        void ITable.Attach(object entity) => Table.Attach(entity);
        void ITable.Attach(object entity, bool asModified) => Table.Attach(entity, asModified);
        void ITable.Attach(object entity, object original) => Table.Attach(entity, original);
        void ITable.AttachAll(IEnumerable entities) => Table.AttachAll(entities);
        void ITable.AttachAll(IEnumerable entities, bool asModified) => Table.AttachAll(entities, asModified);
        void ITable.DeleteAllOnSubmit(IEnumerable entities) => Table.DeleteAllOnSubmit(entities);
        void ITable.DeleteOnSubmit(object entity) => Table.DeleteOnSubmit(entity);
        ModifiedMemberInfo[] ITable.GetModifiedMembers(object entity) => Table.GetModifiedMembers(entity);
        object ITable.GetOriginalEntityState(object entity) => Table.GetOriginalEntityState(entity);
        void ITable.InsertAllOnSubmit(IEnumerable entities) => Table.InsertAllOnSubmit(entities);
        void ITable.InsertOnSubmit(object entity) => Table.InsertOnSubmit(entity);

        // ITable<TEntity> and the Table<TEntity> members
        public void Attach(TEntity entity) => _table.Attach(entity);
        public void Attach(TEntity entity, bool asModified) => _table.Attach(entity, asModified);
        public void Attach(TEntity entity, TEntity original) => _table.Attach(entity, original);
        public void AttachAll<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity => _table.AttachAll(entities);
        public void AttachAll<TSubEntity>(IEnumerable<TSubEntity> entities, bool asModified) where TSubEntity : TEntity => _table.AttachAll(entities, asModified);
        public void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity => _table.DeleteAllOnSubmit(entities);
        public void DeleteOnSubmit(TEntity entity) => _table.DeleteOnSubmit(entity);
        public ModifiedMemberInfo[] GetModifiedMembers(TEntity entity) => _table.GetModifiedMembers(entity);
        public IBindingList GetNewBindingList() => _table.GetNewBindingList();
        public TEntity GetOriginalEntityState(TEntity entity) => _table.GetOriginalEntityState(entity);
        public void InsertAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity => _table.InsertAllOnSubmit(entities);
        public void InsertOnSubmit(TEntity entity) => _table.InsertOnSubmit(entity);
        /// <summary>
        /// The text is the table's own.
        /// </summary>
        public override string ToString() => _table.ToString();
    }
}
