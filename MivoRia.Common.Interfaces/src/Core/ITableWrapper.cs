/*
 * Declares a wrapper over a LINQ to SQL table: it takes on the query, enumeration, ITable and
 * IListSource interfaces of System.Data.Linq.Table<TEntity> and restates that class's attach,
 * delete, insert and change-inspection members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq;
using System.Linq;

namespace MivoRia.Common.Interfaces.Core
{
    public interface ITableWrapper<TEntity>
        : IQueryable<TEntity>, IEnumerable<TEntity>, IEnumerable, IQueryable, IQueryProvider, ITable, ITable<TEntity>, IListSource
        where TEntity : class
    {
        // from System.Data.Linq.Table<TEntity>
        void Attach(TEntity entity, bool asModified);
        void Attach(TEntity entity, TEntity original);
        /// <summary>
        /// The TSubEntity constraint lets AttachAll, DeleteAllOnSubmit and InsertAllOnSubmit take
        /// sequences of any subtype of TEntity.
        /// </summary>
        void AttachAll<TSubEntity> (IEnumerable<TSubEntity> entities) where TSubEntity : TEntity;
        void AttachAll<TSubEntity>(IEnumerable<TSubEntity> entities, bool asModified) where TSubEntity : TEntity;
        void DeleteAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity;
        ModifiedMemberInfo[] GetModifiedMembers(TEntity entity);
        System.ComponentModel.IBindingList GetNewBindingList();
        TEntity GetOriginalEntityState(TEntity entity);
        void InsertAllOnSubmit<TSubEntity>(IEnumerable<TSubEntity> entities) where TSubEntity : TEntity;
        String ToString();
    }
}
