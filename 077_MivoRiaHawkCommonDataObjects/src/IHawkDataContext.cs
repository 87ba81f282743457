/*
 * Declares the data-access contract for the Hawk data objects, adding a set of procedure-style
 * calls to the base IDataContext and the IHawkDataContextTables table set. Most calls return LINQ
 * to SQL ISingleResult sequences of a row type, which also expose the procedure's ReturnValue.
 * Three calls return a plain int and one returns IEnumerable. Callers work through this interface
 * rather than a concrete context, so an implementation must supply every member below.
 */
namespace MivoRia.Hawk.Common.DataObjects
{
    using MivoRia.Common.Interfaces.Core;
    using System;
    using System.Collections.Generic;
    using System.Data.Linq;

    public interface IHawkDataContext : IDataContext, IHawkDataContextTables
    {
        int DeleteCustomDataAssociations(int customDataId);

        int UpdateScheduleAssociations(int scheduleId);

        ISingleResult<RecentErrorView> SelectRecentErrors(long? testId, string testName, int? errorId, byte? testType, byte? monitorType, string nodeIdList, int divisionId, byte sortFieldId, byte sortDirectionId, byte groupByTypeId, byte aggregateById, int pageStart, int pageEnd);
        /// <summary>
        /// The paging bounds are nullable here, unlike SelectRecentErrors, where pageStart and
        /// pageEnd must always be given.
        /// </summary>
        ISingleResult<AccountActivity> AccountActivity(long? divisionId, long? parentId, int? parentTypeId, DateTime timeFrame, DateTime? rangeEndTimeFrame, byte sortFieldId, byte sortDirectionId, byte groupByTypeId, int? pageStart, int? pageEnd,long? testId);
        ISingleResult<PointsUsage> GetPointsUsage(byte objectTypeId, long objectId, DateTime reportInterval, bool? groupClientDataByDivision, bool? groupDivisionDataByProduct, bool? groupByReportInterval);
        ISingleResult<PointsUsage> ProductPointsUsage(byte levelTypeId, long? levelId, DateTime reportInterval);
        ISingleResult<PointsUsage> DivisionPointsUsage(byte levelTypeId, long? levelId, DateTime reportInterval);
        ISingleResult<CitySearch> CitySearch(long? id, string name, short numResults);
        ISingleResult<CompanySearch> CompanySearch(long? id, string name, short numResults);
        ISingleResult<DomainSearch> DomainSearch(long? id, string name, short numResults);
        ISingleResult<GlobalIspSearch> GlobalIspSearch(long? id, string name, short numResults);
        ISingleResult<AsnSearch> AsnSearch(long? id, string name, short numResults);
        /// <summary>
        /// Returns IEnumerable rather than ISingleResult, so callers get no ReturnValue from this
        /// call.
        /// </summary>
        IEnumerable<UserAccess> InactiveClientAndDivisionUsers();
        ISingleResult<PointsUsage> GetRecentHoursUsedPoints(long clientId, int hourLookBack, byte objectTypeId, long objectId);
        int CreateSLAReportByDivision(int divisionId);
        ISingleResult<ChangeLogRecord> GetHawkChangeLogs(long objectId, byte objectTypeId, string excludedPropertyLocalizationConstants);
    }
}
