/*
 * Presents an in-memory list as an EF Core DbSet so code written against DbSet can run over plain
 * objects. Because the class re-lists the query interfaces, its members built from the list's
 * AsQueryable implement them, and LINQ over the wrapper runs as LINQ to Objects instead of against
 * a database.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	public class TableWrapperEF<T> : DbSet<T>, IQueryable<T>, IEnumerable<T>, IEnumerable, IQueryable where T : class, new()
	{
		private IList<T> _list;

		public virtual Expression Expression => _list.AsQueryable().Expression;

		public virtual Type ElementType => _list.AsQueryable().ElementType;

		public virtual IQueryProvider Provider => _list.AsQueryable().Provider;

		IQueryProvider IQueryable.Provider => Provider;

		/// <summary>
		/// A list has no EF model behind it (DbSet declares this abstract since EF Core 5).
		/// </summary>
		public override Microsoft.EntityFrameworkCore.Metadata.IEntityType EntityType => null;

		/// <summary>
		/// Leaves the list null, so enumeration, queries and AsList on this instance throw.
		/// </summary>
		public TableWrapperEF()
		{
		}

		public TableWrapperEF(IList<T> list)
		{
			_list = list;
		}

		public T Create()
		{
			return new T();
		}

		public TDerivedEntity Create<TDerivedEntity>() where TDerivedEntity : class, T
		{
			// Returns null rather than a new instance.
			return default(TDerivedEntity);
		}

		public virtual IEnumerator<T> GetEnumerator()
		{
			return _list.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IList<T> AsList()
		{
			// Returns a new list holding the same element references, so adding or removing on it
			// leaves the wrapped list unchanged.
			return new List<T>(_list);
		}
	}
}
