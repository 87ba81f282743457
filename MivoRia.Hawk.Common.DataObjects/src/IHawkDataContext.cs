/*
 * Declares the Hawk data-access contract, combining IDataContext and the Hawk tables from
 * IHawkDataContextTables with named query and update operations. Reporting, points-usage, search
 * and change-log queries return typed rows through LINQ to SQL's disposable ISingleResult. The
 * association, free-service and SLA-report operations take one id and return an int. Every
 * implementing context must match each signature here.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq.Expressions;

using MivoRia.Common.Core;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjects;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
    public interface IHawkDataContext : IDataContext, IHawkDataContextTables
    {
        #region DataContext methods

        int DeleteCustomDataAssociations(int customDataId);

        int UpdateScheduleAssociations(int scheduleId);

        int UpdateClientFreeService(int clientId);

        /// <summary>
        /// Sort field, direction, grouping and aggregation arrive as byte codes, and node ids
        /// travel as one string; the page bounds are required here, unlike in AccountActivity.
        /// </summary>
        ISingleResult<RecentErrorView> SelectRecentErrors(
            long? testId, string testName, int? errorId,
            byte? testType, byte? monitorType, string nodeIdList,
            int divisionId, byte sortFieldId, byte sortDirectionId,
            byte groupByTypeId, byte aggregateById,
            int pageStart, int pageEnd);

        /// <summary>
        /// timeFrame is required and rangeEndTimeFrame optional; the division id is a nullable long
        /// here, while SelectRecentErrors takes an int.
        /// </summary>
        ISingleResult<AccountActivity> AccountActivity(
            long? divisionId, long? parentId,
            int? parentTypeId, DateTime timeFrame,
            DateTime? rangeEndTimeFrame, byte sortFieldId,
            byte sortDirectionId, byte groupByTypeId,
            int? pageStart, int? pageEnd, long? testId);

        ISingleResult<PointsUsage> GetPointsUsage(byte objectTypeId, long objectId,
            DateTime reportInterval, bool? groupClientDataByDivision,
            bool? groupDivisionDataByProduct, bool? groupByReportInterval);

        /// <summary>
        /// ProductPointsUsage and DivisionPointsUsage share one signature and, with GetPointsUsage
        /// and GetRecentHoursUsedPoints, the PointsUsage row type.
        /// </summary>
        ISingleResult<PointsUsage> ProductPointsUsage(
            byte levelTypeId, long? levelId,
            DateTime reportInterval);

        ISingleResult<PointsUsage> DivisionPointsUsage(
            byte levelTypeId, long? levelId,
            DateTime reportInterval);

        /// <summary>
        /// Each of the five lookups takes an optional id, a name and a short cap on the result
        /// count.
        /// </summary>
        ISingleResult<CitySearch> CitySearch(
            long? id, string name, short numResults);

        ISingleResult<CompanySearch> CompanySearch(
            long? id, string name, short numResults);

        ISingleResult<DomainSearch> DomainSearch(
            long? id, string name, short numResults);

        ISingleResult<GlobalIspSearch> GlobalIspSearch(
            long? id, string name, short numResults);

        ISingleResult<AsnSearch> AsnSearch(
            long? id, string name, short numResults);

        /// <summary>
        /// Returns a plain IEnumerable rather than ISingleResult, unlike the other queries.
        /// </summary>
        IEnumerable<UserAccess> InactiveClientAndDivisionUsers();

        ISingleResult<PointsUsage> GetRecentHoursUsedPoints(long clientId, int hourLookBack, byte objectTypeId, long objectId);

        int CreateSLAReportByDivision(int divisionId);

        ISingleResult<ChangeLogRecord> GetHawkChangeLogs(
            long objectId, byte objectTypeId,
            string excludedPropertyLocalizationConstants);
        #endregion
    }
}
