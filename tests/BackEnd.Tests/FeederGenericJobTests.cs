using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Xunit;

namespace BackEnd.Tests;

// FeederUtilityEF.ContextForUnitTest is static: this class runs alone, after the parallel ones.
[CollectionDefinition(nameof(FeederGenericJobTests), DisableParallelization = true)]
public class FeederGenericJobTestsCollection { }

// A generic feeder job that keeps the default query reads its table from HawkDataContextFake.
[Collection(nameof(FeederGenericJobTests))]
public class FeederGenericJobTests
{
    sealed class ListDbSet<T> : Microsoft.EntityFrameworkCore.DbSet<T>, IQueryable<T> where T : class
    {
        readonly IQueryable<T> _rows;
        public ListDbSet(params T[] rows) => _rows = rows.AsQueryable();
        public override Microsoft.EntityFrameworkCore.Metadata.IEntityType EntityType => null;
        Type IQueryable.ElementType => _rows.ElementType;
        System.Linq.Expressions.Expression IQueryable.Expression => _rows.Expression;
        IQueryProvider IQueryable.Provider => _rows.Provider;
        IEnumerator<T> IEnumerable<T>.GetEnumerator() => _rows.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _rows.GetEnumerator();
    }

    [Fact]
    public void A_full_feed_with_the_default_query_feeds_the_active_rows_of_the_table()
    {
        var context = FeederGenericJobUtility.InitializeContextForFeederTestingEF();
        foreach (var p in typeof(HawkDataContextFake).GetProperties().Where(p => p.CanWrite && p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(Microsoft.EntityFrameworkCore.DbSet<>)))
            p.SetValue(context, Activator.CreateInstance(typeof(ListDbSet<>).MakeGenericType(p.PropertyType.GetGenericArguments()), new object[] { Array.CreateInstance(p.PropertyType.GetGenericArguments()[0], 0) }));
        context.SmsConfiguration = new ListDbSet<SmsConfiguration>(
            new SmsConfiguration { Id = 3, Name = "default", StatusTypeId = 0, ChangeDate = DateTime.UtcNow },
            new SmsConfiguration { Id = 4, Name = "retired", StatusTypeId = 1, ChangeDate = DateTime.UtcNow });

        var job = FeederSmsConfigurationJob.Instance ?? FeederGenericJob<int, FeederSmsConfiguration, SmsConfiguration>.Instantiate<FeederSmsConfigurationJob>();
        job.DirectoryName = Directory.CreateTempSubdirectory("backend-generic-feeder").FullName;
        job.RunOnlyOnce = true;
        job.RunAsync().Wait(); // initialize, full write, terminate

        Assert.Equal(1, job.Count); // the default full query keeps StatusTypeId 0 only
    }
}
