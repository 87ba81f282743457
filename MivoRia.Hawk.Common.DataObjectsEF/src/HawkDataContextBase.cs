/*
 * Builds an Entity Framework Core context over a SQL Server connection supplied by the caller.
 * While the model is built, it configures every type in this assembly that is in HawkDataContext's
 * namespace. Types marked Keyless are registered without a key. Types deriving from
 * BaseVersionedData, or from BaseVersionedDataAutoMember, have those bases' public read/write
 * properties left out of the mapping. CommandTimeout reads and writes the timeout on the context's
 * Database facade.
 */
using System.Data;
using System.Data.Common;
using MivoRia.Common.Core.IO;
using Microsoft.EntityFrameworkCore;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
	public class HawkDataContextBase : DbContext
	{
		private readonly DbConnection _connection;
		public HawkDataContextBase(IDbConnection connection)
		{
			// Only a DbConnection is kept; any other IDbConnection implementation leaves the field
			// null.
			_connection = connection as DbConnection;
		}

		public int CommandTimeout
		{
			// A context with no timeout set reads as 0.
			get { return Database.GetCommandTimeout() ?? 0; }
			set { Database.SetCommandTimeout(value); }
		}

		protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
		{
			optionsBuilder.UseSqlServer(_connection);
		}

		[SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "No need to dispose because context will be active for duration of this runtime")]
		protected override void OnModelCreating(ModelBuilder modelBuilder)
		{
			// Collects the names of public instance properties that have both a public getter and
			// a public setter; these are the ones later excluded from mapping.
			static string[] GetPublicProperties(System.Type type) => type.GetProperties(BindingFlags.Instance | BindingFlags.Public)
				.Where(y => y.CanWrite && y.CanRead && y.GetMethod.IsPublic && y.SetMethod.IsPublic)
				.Select(z => z.Name)
				.ToArray();
			var namespaceName = typeof(HawkDataContext).Namespace;
			string entityMethodName = nameof(ModelBuilder.Entity);
			// Finds the parameterless generic Entity<T>() overload, which is called through
			// reflection because the entity types are only known at run time.
			var entityMethod = typeof(ModelBuilder).GetMethods(BindingFlags.Public | BindingFlags.Instance)
				.FirstOrDefault(m => m.Name == entityMethodName && m.GetParameters().Length == 0);
			var emptyParameters = new object[] { };

			var versionedDataIgnoreProperties = GetPublicProperties(typeof(BaseVersionedData));
			var versionedDataAutoIgnoreProperties = GetPublicProperties(typeof(BaseVersionedDataAutoMember));

			var dataTypes = Assembly.GetExecutingAssembly().GetTypes()
				.Where(t => string.Equals(t.Namespace, namespaceName));
			foreach (var dataType in dataTypes)
			{
				if (dataType.GetCustomAttribute<KeylessAttribute>() != null)
				{
					var refType = entityMethod.MakeGenericMethod(dataType).Invoke(modelBuilder, emptyParameters);
					var entityTypeBuilder = refType as Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder;
					entityTypeBuilder.HasNoKey();
					if (dataType.GetCustomAttribute<TablelessAttribute>() != null)
					{
						// A null view name leaves the keyless type without a view mapping.
						entityTypeBuilder.ToView(null);
					}
				}
				if(typeof(BaseVersionedData).IsAssignableFrom(dataType))
				{
					var refType = entityMethod.MakeGenericMethod(dataType).Invoke(modelBuilder, emptyParameters);

					var entityTypeBuilder = refType as Microsoft.EntityFrameworkCore.Metadata.Builders.EntityTypeBuilder;
					// Each inherited base property is ignored, so it gets no column in the derived
					// type's mapping.
					foreach (var ignoreProperty in versionedDataIgnoreProperties)
					{
						entityTypeBuilder.Ignore(ignoreProperty);
					}
					if (typeof(BaseVersionedDataAutoMember).IsAssignableFrom(dataType))
					{
						foreach (var ignoreProperty in versionedDataAutoIgnoreProperties)
						{
							entityTypeBuilder.Ignore(ignoreProperty);
						}
					}
				}
			}
		}
	}
}
