/*
 * Exposes database stored procedures as typed methods on the data context, and adapts the context
 * to the IDataContext and IHawkDataContextTables interfaces. Each procedure wrapper carries
 * Function and Parameter mapping attributes and packs its arguments into an array in declaration
 * order. It then hands its own MethodInfo, from MethodBase.GetCurrentMethod, to Execute or
 * ExecuteNonQuery, which pass it to ExecuteMethodCall so the attributes name the procedure and its
 * parameters. Both helpers catch every exception, log it through the static DefaultLogger when one
 * is set, and return null or -1, so callers check those values instead of catching. The interface
 * members at the end forward to the base class.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Reflection;
using MivoRia.Common.Interfaces.Core;
using Mindbox.Data.Linq;
using System.Data.Linq;

namespace MivoRia.Hawk.Common.DataObjects
{
    partial class HawkDataContext
    {
        /// <summary>
        /// The Function name is the stored procedure that runs, and it is read from this method's
        /// attributes at call time. Renaming the C# method changes nothing; changing the attribute
        /// points the call at a different procedure.
        /// </summary>
        [Function(Name = "DeleteCustomDataAssociations")]
        public int DeleteCustomDataAssociations([Parameter(Name = "@CustomDataId", DbType = "INT")] int customDataId)
        {
            // GetCurrentMethod has to be called here, inside the attributed method, so the
            // MethodInfo carries this method's Function and Parameter attributes. Calling it
            // inside the helper would hand over the helper's own MethodInfo instead. The result is
            // 0 on success and -1 after a logged failure, not a row count.
            return ExecuteNonQuery(MethodBase.GetCurrentMethod(), customDataId);
        }

        [Function(Name = "UpdateScheduleAssociations")]
        public int UpdateScheduleAssociations([Parameter(Name = "@ScheduleId", DbType = "INT")] int scheduleId)
        {
            // Follows the same pattern as DeleteCustomDataAssociations: the single id is the only
            // argument, which is the one-parameter shape that ExecuteNonQuery supports.
            return ExecuteNonQuery(MethodBase.GetCurrentMethod(), scheduleId);
        }

        [Function(Name = "AccountActivity")]
        public ISingleResult<AccountActivity> AccountActivity(
            [Parameter(Name = "@DivisionId", DbType = "BIGINT")] long? divisionId,
            [Parameter(Name = "@ParentId", DbType = "BIGINT")] long? parentId,
            [Parameter(Name = "@ParentTypeId", DbType = "INT")] int? parentTypeId,
            [Parameter(Name = "@TimeFrame", DbType = "DATETIME")] DateTime timeFrame,
            [Parameter(Name = "@RangeEndTimeFrame", DbType = "DATETIME")] DateTime? rangeEndTimeFrame,
            [Parameter(Name = "@SortFieldId", DbType = "TINYINT")] byte sortFieldId,
            [Parameter(Name = "@SortDirectionId", DbType = "TINYINT")] byte sortDirectionId,
            [Parameter(Name = "@GroupByTypeId", DbType = "TINYINT")] byte groupByTypeId,
            [Parameter(Name = "@PageStart", DbType = "INT")] int? pageStart,
            [Parameter(Name = "@PageEnd", DbType = "INT")] int? pageEnd,
            [Parameter(Name = "@TestId", DbType = "BIGINT")] long? testId)
        {
            // Array positions must follow the method's parameter order exactly, because the values
            // are matched to the declared parameters by position. For example, swapping
            // sortFieldId and sortDirectionId here would send each value under the other's
            // procedure parameter name.
            object[] param = { divisionId, parentId, parentTypeId, timeFrame,rangeEndTimeFrame, sortFieldId,
                sortDirectionId, groupByTypeId, pageStart, pageEnd, testId };
            // A null return means the call failed and was logged, while a successful call returns
            // a result object even when it holds no rows.
            return Execute<AccountActivity>(MethodBase.GetCurrentMethod(), param);
        }

        /// <summary>
        /// Returns the errors encountered during recent test runs and also the total number of errors
        /// encountered per test when errors are aggregated.
        /// </summary>
        /// <param name="sortFieldId"> column to sort by</param>
        /// <param name="sortDirectionId"> sort either ascending or descending</param>
        /// <param name="groupByTypeId">group by error record or test</param>
        /// <param name="aggregateById">aggregate errors based on specific columns </param>
        /// <param name="pageStart">page start for pagination </param>
        /// <param name="pageEnd">page end for pagination </param>
        [Function(Name = "SelectRecentErrors")]
        public ISingleResult<RecentErrorView> SelectRecentErrors(
            [Parameter(Name = "@TestId", DbType = "BIGINT")] long? testId,
            [Parameter(Name = "@TestName", DbType = "NVARCHAR(128)")] string testName,
            [Parameter(Name = "@ErrorId", DbType = "INT")] int? errorId,
            [Parameter(Name = "@TestTypeId", DbType = "TINYINT")] byte? testType,
            [Parameter(Name = "@MonitorTypeId", DbType = "TINYINT")] byte? monitorType,
            [Parameter(Name = "@NodeIdList", DbType = "VARCHAR(MAX)")] string nodeIdList,
            [Parameter(Name = "@DivisionId", DbType = "INT")] int divisionId,
            [Parameter(Name = "@SortFieldId", DbType = "TINYINT")] byte sortFieldId,
            [Parameter(Name = "@SortDirectionId", DbType = "TINYINT")] byte sortDirectionId,
            [Parameter(Name = "@GroupByTypeId", DbType = "TINYINT")] byte groupByTypeId,
            [Parameter(Name = "@AggregateById", DbType = "TINYINT")] byte aggregateById,
            [Parameter(Name = "@PageStart", DbType = "INT")] int pageStart,
            [Parameter(Name = "@PageEnd", DbType = "INT")] int pageEnd)
        {
            // Thirteen values in the same order as the thirteen parameters above. The nullable
            // filters, such as testId, errorId and nodeIdList, may be null. divisionId, the sort
            // and group selectors and the page bounds are value types, so they always carry a
            // value.
            object[] param = { testId, testName, errorId, testType, monitorType, nodeIdList, divisionId, sortFieldId,
                sortDirectionId, groupByTypeId, aggregateById, pageStart, pageEnd };
            return Execute<RecentErrorView>(MethodBase.GetCurrentMethod(), param);
        }
        /// <summary>
        /// Returns the same PointsUsage row type as ProductPointsUsage, DivisionPointsUsage and
        /// GetRecentHoursUsedPoints, so that type's column mapping has to fit the results of all
        /// four procedures.
        /// </summary>
        [Function(Name = "GetPointsUsage")]
        public ISingleResult<PointsUsage> GetPointsUsage(
            [Parameter(Name = "@ObjectTypeId", DbType = "TINYINT")] byte objectTypeId,
            [Parameter(Name = "@ObjectId", DbType = "BIGINT")] long objectId,
            [Parameter(Name = "@ReportInterval", DbType = "DATETIME")] DateTime reportInterval,
            [Parameter(Name = "@GroupClientDataByDivision", DbType = "BIT")] bool? groupClientDataByDivision,
            [Parameter(Name = "@GroupDivisionDataByProduct", DbType = "BIT")] bool? groupDivisionDataByProduct,
            [Parameter(Name = "@GroupByReportInterval", DbType = "BIT")] bool? groupByReportInterval)
        {
            object[] param = { objectTypeId, objectId, reportInterval, groupClientDataByDivision,
                groupDivisionDataByProduct, groupByReportInterval };
            return Execute<PointsUsage>(MethodBase.GetCurrentMethod(), param);
        }
        [Function(Name = "ProductPointsUsage")]
        public ISingleResult<PointsUsage> ProductPointsUsage(
            [Parameter(Name = "@levelTypeId", DbType = "TINYINT")] byte levelTypeId,
            [Parameter(Name = "@levelId", DbType = "BIGINT")] long? levelId,
            [Parameter(Name = "@reportInterval", DbType = "DATETIME")] DateTime reportInterval)
        {
            object[] param = { levelTypeId, levelId, reportInterval };
            return Execute<PointsUsage>(MethodBase.GetCurrentMethod(), param);
        }
        [Function(Name = "DivisionPointsUsage")]
        public ISingleResult<PointsUsage> DivisionPointsUsage(
            [Parameter(Name = "@levelTypeId", DbType = "TINYINT")] byte levelTypeId,
            [Parameter(Name = "@levelId", DbType = "BIGINT")] long? levelId,
            [Parameter(Name = "@reportInterval", DbType = "DATETIME")] DateTime reportInterval)
        {
            object[] param = { levelTypeId, levelId, reportInterval };
            return Execute<PointsUsage>(MethodBase.GetCurrentMethod(), param);
        }

        [Function(Name = "GetRecentHoursUsedPoints")]
        public ISingleResult<PointsUsage> GetRecentHoursUsedPoints(
            [Parameter(Name = "@ClientId", DbType = "INT")] long clientId,
            [Parameter(Name = "@HourLookBack", DbType = "TINYINT")] int hourLookBack,
            [Parameter(Name = "@ObjectTypeId", DbType = "TINYINT")] byte objectTypeId,
            [Parameter(Name = "@ObjectId", DbType = "BIGINT")] long objectId)
        {
            var param = new object[] { clientId, hourLookBack, objectTypeId, objectId };
            return Execute<PointsUsage>(MethodBase.GetCurrentMethod(), param);
        }

        /// <summary>
        /// The caller learns only whether the call completed (0) or failed and was logged (-1), and
        /// nothing the procedure itself returns.
        /// </summary>
        [Function(Name = "CreateSLAReportByDivision")]
        public int CreateSLAReportByDivision(
            [Parameter(Name = "@DivisionId", DbType = "INT")] int divisionId)
        {
            return ExecuteNonQuery(MethodBase.GetCurrentMethod(), divisionId);
        }

        [Function(Name = "CitySearch")]
        public ISingleResult<CitySearch> CitySearch(
            [Parameter(Name = "@id", DbType = "INT")] long? id,
            [Parameter(Name = "@keyword", DbType = "NVARCHAR(252)")] string name,
            [Parameter(Name = "@numResults", DbType = "INT")] short numResults)
        {
            var param = new object[] { id, name, numResults };
            return Execute<CitySearch>(MethodBase.GetCurrentMethod(), param);
        }

        [Function(Name = "CompanySearch")]
        public ISingleResult<CompanySearch> CompanySearch(
            [Parameter(Name = "@id", DbType = "INT")] long? id,
            [Parameter(Name = "@keyword", DbType = "NVARCHAR(252)")] string name,
            [Parameter(Name = "@numResults", DbType = "INT")] short numResults)
        {
            var param = new object[] { id, name, numResults };
            return Execute<CompanySearch>(MethodBase.GetCurrentMethod(), param);
        }

        [Function(Name = "DomainSearch")]
        public ISingleResult<DomainSearch> DomainSearch(
            [Parameter(Name = "@id", DbType = "INT")] long? id,
            [Parameter(Name = "@keyword", DbType = "NVARCHAR(252)")] string name,
            [Parameter(Name = "@numResults", DbType = "INT")] short numResults)
        {
            var param = new object[] { id, name, numResults };
            return Execute<DomainSearch>(MethodBase.GetCurrentMethod(), param);
        }

        [Function(Name = "GlobalIspSearch")]
        public ISingleResult<GlobalIspSearch> GlobalIspSearch(
            [Parameter(Name = "@id", DbType = "INT")] long? id,
            [Parameter(Name = "@keyword", DbType = "NVARCHAR(252)")] string name,
            [Parameter(Name = "@numResults", DbType = "INT")] short numResults)
        {
            var param = new object[] { id, name, numResults };
            return Execute<GlobalIspSearch>(MethodBase.GetCurrentMethod(), param);
        }

        [Function(Name = "AsnSearch")]
        public ISingleResult<AsnSearch> AsnSearch(
            [Parameter(Name = "@id", DbType = "INT")] long? id,
            [Parameter(Name = "@keyword", DbType = "NVARCHAR(252)")] string name,
            [Parameter(Name = "@numResults", DbType = "INT")] short numResults)
        {
            var param = new object[] { id, name, numResults };
            return Execute<AsnSearch>(MethodBase.GetCurrentMethod(), param);
        }
        /// <summary>
        /// Unlike the attributed wrappers, this runs a literal SQL command through ExecuteQuery,
        /// which maps result columns onto UserAccess by name. It has no try/catch, so a failure
        /// reaches the caller as an exception rather than as null.
        /// </summary>
        public IEnumerable<UserAccess> InactiveClientAndDivisionUsers()
        {
            return ExecuteQuery<Hawk.Common.DataObjects.UserAccess>("exec InactiveClientAndDivisionUsers");
        }

        [Function(Name = "GetChangeLogs_Hawk")]
        public ISingleResult<ChangeLogRecord> GetHawkChangeLogs(
            [Parameter(Name = "@ObjectId", DbType = "BIGINT")] long objectId,
            [Parameter(Name = "@ObjectTypeId", DbType = "TINYINT")] byte objectTypeId,
            [Parameter(Name = "@HeavyProps", DbType = "VARCHAR(MAX)")] string excludedPropertyLocalizationConstants)
        {
            object[] parameters = { objectId, objectTypeId, excludedPropertyLocalizationConstants };
            return Execute<ChangeLogRecord>(MethodBase.GetCurrentMethod(), parameters);
        }

        /// <summary>
        /// Shared runner for the procedures that return rows. It passes the wrapper's MethodInfo
        /// and argument array to ExecuteMethodCall and casts ReturnValue to ISingleResult&lt;T&gt;.
        /// T must match the wrapper's declared element type, or the cast throws, and that exception
        /// is caught like any database error.
        /// </summary>
        private ISingleResult<T> Execute<T>(MethodBase methodBase, object[] param)
        {
            try
            {
                // The cast to MethodInfo holds because every caller passes the MethodBase of an
                // ordinary method, not of a constructor.
                IExecuteResult result = this.ExecuteMethodCall(this, (MethodInfo)methodBase, param);
                return (ISingleResult<T>)result.ReturnValue;
            }
            catch (Exception ex)
            {
                // DefaultLogger is static and may be unset. Without it the exception is dropped
                // and only the null return remains.
                if (DefaultLogger != null)
                {
                    DefaultLogger.Exception(ex);
                }
                // Only exceptions raised while making the call and casting its result are caught
                // here. Rows are read later, when the caller enumerates the result outside this
                // try block.
                return null;
            }
        }

        /// <summary>
        /// Runs a procedure that takes exactly one integer argument. dataObjectId becomes the
        /// single element of ExecuteMethodCall's params array, so it only fits wrappers with one
        /// declared parameter. Anything the procedure returns is discarded: 0 means the call
        /// completed and -1 means an exception was caught.
        /// </summary>
        private int ExecuteNonQuery(MethodBase methodBase, int dataObjectId)
        {
            try
            {
                this.ExecuteMethodCall(this, (MethodInfo)methodBase, dataObjectId);
                return 0;
            }
            catch (Exception ex)
            {
                if (DefaultLogger != null)
                {
                    DefaultLogger.Exception(ex);
                }
                return -1;
            }
        }

        #region IDataContext Members

        /// <summary>
        /// These explicit interface implementations forward straight to the base-class members.
        /// Code holding an IDataContext therefore sees the same tables, tracking flag, conflicts,
        /// transaction and timeout as code using the context directly.
        /// </summary>
        System.Data.Linq.Table<TEntity> IDataContext.GetTable<TEntity>()
        {
            return base.GetTable<TEntity>();
        }

        bool IDataContext.ObjectTrackingEnabled
        {
            get { return base.ObjectTrackingEnabled; }
            set { base.ObjectTrackingEnabled = value; }
        }

        System.Data.Linq.ChangeConflictCollection IDataContext.ChangeConflicts
        {
            get { return base.ChangeConflicts; }
        }

        System.Data.IDbTransaction IDataContext.Transaction
        {
            get => base.Transaction;
            set => base.Transaction = value;
        }

        int IDataContext.CommandTimeout
        {
            get => base.CommandTimeout;
            set => base.CommandTimeout = value;
        }

        #endregion

        #region IHawkDataContextTables Members

        /// <summary>
        /// IHawkDataContextTables declares its own GetTable, so it needs a separate explicit
        /// implementation. Both interface versions return the same base table for a given TEntity.
        /// </summary>
        System.Data.Linq.Table<TEntity> IHawkDataContextTables.GetTable<TEntity>()
        {
            return base.GetTable<TEntity>();
        }

        #endregion
    }
}
#pragma warning restore 1591
