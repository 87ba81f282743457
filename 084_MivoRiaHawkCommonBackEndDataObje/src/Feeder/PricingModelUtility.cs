using System;
using System.Linq;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Pricing Model utility class.
    /// </summary>
    public class PricingModelUtility
    {
        /// <summary>
        /// Returns the pricing model based on the time and other arguments.
        /// </summary>
        /// <param name="businessContracts">The 'BusinessContract' data queryable.</param>
        /// <param name="clientId">The client ID.</param>
        /// <param name="utcDate">The UTC date/time to find the pricing model based on a valid date range.</param>
        /// <returns>Null if no valid pricing model found; otherwise the valid pricing model.</returns>
        public static byte? GetPricingModel(IQueryable<BusinessContract> businessContracts, long clientId, DateTime utcDate, out int counter, out short? storageId)
        {
            // Only rows with object type 17 for this client are considered. The ordering by start
            // time ascending, then longest end time first, then Id, is what lets the overload
            // below stop at the first contract that starts after the date.
            IQueryable<BusinessContract> query = businessContracts.Where(c => c.ObjectTypeId == 17 && c.ObjectId.GetValueOrDefault() == clientId).OrderBy(c => c.StartTime).ThenByDescending(c => c.EndTime).ThenBy(c => c.Id);
            return GetPricingModel(query, utcDate, out counter, out storageId);
        }

        /// <summary>
        /// Returns the pricing model based on the time and other arguments.
        /// </summary>
        /// <param name="query">The ordered 'BusinessContract' data queryable.</param>
        /// <param name="utcDate">The UTC date/time to find the pricing model based on a valid date range.</param>
        /// <returns>Null if no valid pricing model found; otherwise the valid pricing model.</returns>
        public static byte? GetPricingModel(IQueryable<BusinessContract> query, DateTime utcDate, out int counter, out short? storageId)
        {
            byte? pricingModel = null;
            DateTime endTimeMostRecent = DateTime.MinValue;
            counter = 0;
            storageId = null;

            // Contracts are walked in start-time order. The first one whose range contains the
            // date wins outright. Until then, the expired contract with the latest end time is
            // remembered as a fallback, so a customer whose contracts have all lapsed keeps the
            // most recent plan. Counter reports how many rows were read.
            foreach (BusinessContract businessContract in query)
            {
                ++counter;
                DateTime endTime = businessContract.EndTime;
                DateTime startTime = businessContract.StartTime;
                if (startTime <= utcDate)
                {
                    if (utcDate <= endTime)
                    {
                        pricingModel = businessContract.PricingModelId;
                        storageId = businessContract.StorageModelId;
                        break;
                    }
                    else if (endTime > endTimeMostRecent)
                    {
                        endTimeMostRecent = endTime;
                        pricingModel = businessContract.PricingModelId;
                        storageId = businessContract.StorageModelId;
                    }
                }
                else
                {
                    // Every later row starts even later, so none can cover the date. This depends
                    // on the query being ordered by start time.
                    break;
                }
            }
            // Null only when no contract has started by the date, including when the query is
            // empty. In that case storageId is also null.
            return pricingModel;
        }
    }
}
