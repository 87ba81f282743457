/*
 * Loads the child data of Glimpse sites (variations, page groups, packages, API endpoint links and
 * insight elements) from the Hawk data context and attaches it to the FeederGlimpseSite objects
 * held by the job. There are two styles of loader. The DoOptimized methods each read a table once
 * and route every row to its site through the site dictionary passed in. The Do...Query methods
 * loop over the job's _list and run one query per active site. Each method reports its row count
 * and duration through a LoggerTimer.
 */
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Server.Data;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

public partial class FeederGlimpseSiteJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseSite>
{
    /// <summary>
    /// Reads the table once and routes each variation row to its site through the dictionary; rows
    /// whose SiteId is not a key are read but ignored.
    /// </summary>
    private static void DoOptimizedQueryGlimpseSiteAssociatedVariations(IHawkDataContext hawkDataContext, Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
    {
        IQueryable<GlimpseSiteVariation> glimpseSiteVariation = hawkDataContext.GlimpseSiteVariation.Where((GlimpseSiteVariation c) => c.StatusTypeId == 0);
        // For small site sets the query is narrowed to the dictionary's site ids. Above
        // FeederJob.MaxItemsForFullScan the whole filtered table is scanned instead, and the
        // TryGetValue below drops rows for other sites.
        if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
        {
            glimpseSiteVariation = from filter in glimpseSiteVariation
                where glimpseSiteDict.Keys.Contains(filter.SiteId)
                select filter;
        }
        t.Start();
        foreach (GlimpseSiteVariation item in glimpseSiteVariation)
        {
            if (glimpseSiteDict.TryGetValue(item.SiteId, out var value))
            {
                value.AddVariation(new FeederGlimpseSiteVariation(item));
            }
            // The counter counts every row read, including rows for sites that are not in the
            // dictionary.
            ++t.Counter;
        }
        t.Suffix = "table=GlimpseSiteVariation";
        t.Stop();
    }


    /// <summary>
    /// Does the same work as the variation loader for page groups, then sorts each site's page
    /// groups once, after all rows have been added.
    /// </summary>
    private static void DoOptimizedQueryGlimpseSiteAssociatedPageGroups(IHawkDataContext hawkDataContext, Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
    {
        IQueryable<GlimpseSitePageGroup> glimpseSitePageGroup = hawkDataContext.GlimpseSitePageGroup.Where((GlimpseSitePageGroup c) => c.StatusTypeId == 0);
        if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
        {
            glimpseSitePageGroup = from filter in glimpseSitePageGroup
                where glimpseSiteDict.Keys.Contains(filter.SiteId)
                select filter;
        }
        t.Start();
        foreach (GlimpseSitePageGroup item in glimpseSitePageGroup)
        {
            if (glimpseSiteDict.TryGetValue(item.SiteId, out var value))
            {
                value.AddPageGroup(new FeederGlimpseSitePageGroup(item));
            }
            ++t.Counter;
        }
        // The sort runs over every site in the dictionary, including sites that received no rows.
        foreach (FeederGlimpseSite value2 in glimpseSiteDict.Values)
        {
            value2.SortPageGroups();
        }
        t.Suffix = "table=GlimpseSitePageGroup";
        t.Stop();
    }


    /// <summary>
    /// Unlike the other optimized loaders, packages are matched by package id, not site id. Active
    /// sites in _list are grouped by PackageId, and each package row is fanned out to every site in
    /// its group.
    /// </summary>
    private void DoOptimizedQueryGlimpseSiteAssociatedPackages(IHawkDataContext hawkDataContext, Dictionary<int, FeederGlimpseSite> glimpseSiteDict, LoggerTimer t)
    {
        IQueryable<GlimpseSitePackage> glimpseSitePackage = hawkDataContext.GlimpseSitePackage.Where((GlimpseSitePackage c) => c.StatusTypeId == 0);
        // Only active sites with a positive PackageId get a map entry. For example, sites 1 and 2
        // on package 7 give the entry 7 -> [site1, site2].
        Dictionary<int, List<FeederGlimpseSite>> glimpsePackageIdToSitesDict = Enumerable.ToDictionary(
            from x in _list
            where x.IsActive && x.PackageId > 0
            group x by x.PackageId, (IGrouping<int, FeederGlimpseSite> g) => g.Key, (IGrouping<int, FeederGlimpseSite> g) => Enumerable.ToList(g));
        // The size check uses the site dictionary's count, but the narrowing filter uses the
        // package ids from the map built above.
        if (glimpseSiteDict.Count <= FeederJob.MaxItemsForFullScan)
        {
            glimpseSitePackage = from filter in glimpseSitePackage
                where glimpsePackageIdToSitesDict.Keys.Contains(filter.Id)
                select filter;
        }
        t.Start();
        int num = 0;
        foreach (GlimpseSitePackage item in glimpseSitePackage)
        {
            int id = item.Id;
            if (glimpsePackageIdToSitesDict.TryGetValue(id, out var value))
            {
                // One FeederGlimpseSitePackage instance is created per package row and shared by
                // all sites in the group. The hard-limit flag is false when
                // PackagesWithHardLimitReached is null.
                FeederGlimpseSitePackage package = new FeederGlimpseSitePackage(item, PackagesWithHardLimitReached?.Contains(item.Id) ?? false);
                foreach (FeederGlimpseSite item2 in value)
                {
                    if (id > 0)
                    {
                        // num counts site assignments, not package rows: one package shared by
                        // three sites adds 3.
                        ++num;
                        item2.Package = package;
                    }
                }
            }
            ++t.Counter;
        }
        // Sites in the dictionary with PackageId 0 get the package returned by GetDefaultPackage
        // instead.
        foreach (FeederGlimpseSite value2 in glimpseSiteDict.Values)
        {
            if (value2.PackageId == 0)
            {
                value2.Package = GetDefaultPackage(value2);
            }
        }
        t.Suffix = $"table=AlertGroupItemNotification/sites-w/packages={num}";
        t.Stop();
    }


    /// <summary>
    /// Runs one page-group query per active site in _list, then sorts that site's page groups.
    /// </summary>
    private void DoGlimpseSitePageGroupQuery()
    {
        LoggerTimer t = new LoggerTimer(Log);
        IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
        IQueryable<GlimpseSitePageGroup> glimpseSitePageGroup = context.GlimpseSitePageGroup;
        int count = _list.Count;
        int num = 0;
        int glimpseSiteId = 0;
        // The lambda captures glimpseSiteId, so the value is read each time the query is
        // enumerated. Reassigning it before each foreach runs the same query for the next site.
        IQueryable<GlimpseSitePageGroup> glimpseSitePageGroup2 = glimpseSitePageGroup.Where((GlimpseSitePageGroup c) => c.SiteId == glimpseSiteId && c.StatusTypeId == 0);
        while (num < count)
        {
            FeederGlimpseSite feederGlimpseSite = _list[num++];
            if (!feederGlimpseSite.IsActive)
            {
                continue;
            }
            glimpseSiteId = feederGlimpseSite.Id;
            foreach (GlimpseSitePageGroup item in glimpseSitePageGroup2)
            {
                if (feederGlimpseSite.AddPageGroup(new FeederGlimpseSitePageGroup(item)))
                {
                    // Only rows that AddPageGroup accepts are counted.
                    ++t.Counter;
                }
            }
            feederGlimpseSite.SortPageGroups();
        }
        t.Stop();
    }

    /// <summary>
    /// Runs one query per active site, reading PushApiEndpointAssociation rows whose ObjectId
    /// equals the site id and whose ObjectTypeId is 75. Each matching endpoint id is added to the
    /// site.
    /// </summary>
    private void DoQueryApiEndpointAssociations()
    {
        LoggerTimer t = new LoggerTimer(Log);
        IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
        int siteId = 0;
        IQueryable<PushApiEndpointAssociation> pushApiEndpointAssociations = context.PushApiEndpointAssociation.Where((PushApiEndpointAssociation p) => p.ObjectId == siteId && p.ObjectTypeId == 75);
        int count = _list.Count;
        int num = 0;
        while (num < count)
        {
            FeederGlimpseSite feederGlimpseSite = _list[num++];
            if (!feederGlimpseSite.IsActive)
            {
                continue;
            }
            siteId = feederGlimpseSite.Id;
            foreach (PushApiEndpointAssociation item in pushApiEndpointAssociations)
            {
                if (feederGlimpseSite.AddEndpointId(item.PushApiEndpointId))
                {
                    ++t.Counter;
                }
                else
                {
                    // Once AddEndpointId returns false, the remaining rows for this site are not
                    // read.
                    break;
                }
            }
        }
        t.Stop();
    }
    /// <summary>
    /// Attaches variations per active site using the same captured-variable pattern as the
    /// page-group query. Only accepted rows are counted.
    /// </summary>
    private void DoGlimpseSiteVariationQuery()
    {
        LoggerTimer t = new LoggerTimer(Log);
        IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
        IQueryable<GlimpseSiteVariation> glimpseSiteVariation = context.GlimpseSiteVariation;
        int count = _list.Count;
        int num = 0;
        int glimpseSiteId = 0;
        IQueryable<GlimpseSiteVariation> glimpseSiteVariation2 = glimpseSiteVariation.Where((GlimpseSiteVariation c) => c.SiteId == glimpseSiteId && c.StatusTypeId == 0);
        while (num < count)
        {
            FeederGlimpseSite feederGlimpseSite = _list[num++];
            if (!feederGlimpseSite.IsActive)
            {
                continue;
            }
            glimpseSiteId = feederGlimpseSite.Id;
            foreach (GlimpseSiteVariation item in glimpseSiteVariation2)
            {
                if (feederGlimpseSite.AddVariation(new FeederGlimpseSiteVariation(item)))
                {
                    ++t.Counter;
                }
            }
        }
        t.Stop();
    }

    /// <summary>
    /// Gives each active site its package. The package is queried once per distinct package id, and
    /// the resulting FeederGlimpseSitePackage instance is shared by all later sites with that id.
    /// </summary>
    private void DoGlimpseSitePackageQuery()
    {
        LoggerTimer t = new LoggerTimer(Log);
        IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
        IQueryable<GlimpseSitePackage> glimpseSitePackage = context.GlimpseSitePackage;
        int count = _list.Count;
        int num = 0;
        int num2 = 0;
        int packageId = 0;
        // The cache holds the package built for each queried id, so later sites with the same
        // PackageId skip the database.
        Dictionary<int, FeederGlimpseSitePackage> dictionary = new Dictionary<int, FeederGlimpseSitePackage>();
        IQueryable<GlimpseSitePackage> glimpseSitePackage2 = glimpseSitePackage.Where((GlimpseSitePackage c) => c.Id == packageId && c.StatusTypeId == 0);
        while (num2 < count)
        {
            FeederGlimpseSite feederGlimpseSite = _list[num2++];
            if (!feederGlimpseSite.IsActive)
            {
                continue;
            }
            packageId = feederGlimpseSite.PackageId;
            FeederGlimpseSitePackage feederGlimpseSitePackage;
            if (packageId > 0)
            {
                // On a cache miss, TryGetValue leaves the variable null. If the query returns no
                // row, it stays null and the site keeps its current Package.
                if (!dictionary.TryGetValue(packageId, out feederGlimpseSitePackage))
                {
                    foreach (GlimpseSitePackage item in glimpseSitePackage2)
                    {
                        // The counter counts package rows loaded from the database, not sites.
                        ++t.Counter;
                        feederGlimpseSitePackage = new FeederGlimpseSitePackage(item, PackagesWithHardLimitReached?.Contains(item.Id) ?? false);
                        dictionary.Add(packageId, feederGlimpseSitePackage);
                    }
                }
            }
            else
            {
                // A PackageId of 0 or less uses GetDefaultPackage and never queries the database.
                feederGlimpseSitePackage = GetDefaultPackage(feederGlimpseSite);
            }
            if (feederGlimpseSitePackage != null)
            {
                feederGlimpseSite.Package = feederGlimpseSitePackage;
                // num counts sites that received a non-null package, whether it came from the
                // database, the cache or the default.
                num++;
            }
        }
        t.Suffix = $"sites-w/packages={num}";
        t.Stop();
    }

    /// <summary>
    /// Runs one join query per active site, selecting CustomTestDataElement rows linked to the site
    /// through associations with ObjectTypeId 75. Each row is registered on the site according to
    /// its type.
    /// </summary>
    private void DoGlimpseSiteInsightQuery()
    {
        LoggerTimer t = new LoggerTimer(Log);
        IHawkDataContext dc = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
        IQueryable<CustomTestDataElement> customTestDataElements = dc.CustomTestDataElement;
        IQueryable<CustomTestDataElementAssociation> customTestDataElementAssociations = dc.CustomTestDataElementAssociation;
        int count = _list.Count;
        int num = 0;
        int glimpseSiteId = 0;
        // The join and the filter run in the database. glimpseSiteId is captured, so each
        // enumeration returns elements for the site assigned just before it.
        IQueryable<CustomTestDataElement> result = from c in customTestDataElements
            join d in customTestDataElementAssociations on c.Id equals d.CustomTestDataElementId
            where d.ObjectTypeId == 75 && d.ObjectId == glimpseSiteId && c.StatusTypeId == 0
            select c;
        while (num < count)
        {
            FeederGlimpseSite feederGlimpseSite = _list[num++];
            if (!feederGlimpseSite.IsActive)
            {
                continue;
            }
            glimpseSiteId = feederGlimpseSite.Id;
            foreach (CustomTestDataElement item in result)
            {
                // Only the InsightTrace and InsightIndicator types are kept, each passing the
                // element id and token. Rows of any other type are skipped. The timer's counter is
                // never incremented in this method.
                switch ((AvailableCustomTestDataType)item.CustomTestDataTypeId)
                {
                    case AvailableCustomTestDataType.InsightTrace:
                        feederGlimpseSite.AddInsightTracepoint(item.Id, item.Token);
                        break;
                    case AvailableCustomTestDataType.InsightIndicator:
                        feederGlimpseSite.AddInsightIndicator(item.Id, item.Token);
                        break;
                }
            }
        }
        t.Stop();
    }
}
