/*
 * Mirrors the LINQ to SQL DataContext surface: typed tables, object tracking, change conflicts, a
 * transaction, a command timeout, and SubmitChanges with or without a ConflictMode.
 */
using System;
using System.Data;
using System.Data.Linq;

namespace MivoRia.Common.Interfaces.Core
{
    public interface IDataContext
    {
        Table<TEntity> GetTable<TEntity>() where TEntity : class;

        Boolean ObjectTrackingEnabled { get; set; }
        ChangeConflictCollection ChangeConflicts { get; }

        IDbTransaction Transaction { get; set; }

        int CommandTimeout { get; set; }

        void SubmitChanges();
        void SubmitChanges(ConflictMode failureMode);
    }
}
