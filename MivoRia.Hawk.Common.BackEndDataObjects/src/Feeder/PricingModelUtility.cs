/*
 * Picks the pricing and storage model that apply to a client at a given UTC time from its business
 * contracts. It takes the contract covering that time, or else the latest-ending one that finished
 * before it.
 */
using System;
using System.Linq;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class PricingModelUtility
    {
        public static byte? GetPricingModel(IQueryable<BusinessContract> businessContracts, long clientId, DateTime utcDate, out int counter, out short? storageId) {
            // Filters to contracts on the client object type, with a null ObjectId counting as 0,
            // ordered by start, then later end first, then Id.
            var query = businessContracts.Where(c => c.ObjectTypeId == (int)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableObjectType.Client && c.ObjectId.GetValueOrDefault() == clientId)
                .OrderBy(c => c.StartTime)
                .ThenByDescending(c => c.EndTime)
                .ThenBy(c => c.Id);

            return GetPricingModel(query, utcDate, out counter, out storageId);
        }

        /// <summary>
        /// Expects contracts sorted by StartTime ascending, since it stops at the first one
        /// starting after utcDate; counter is the number enumerated. Example: contracts over days
        /// 1–10 and 5–20 with utcDate on day 25: neither covers it, so the later end (day 20) wins
        /// and counter is 2. Returns null if none had started by utcDate.
        /// </summary>
        public static byte? GetPricingModel(IQueryable<BusinessContract> query, DateTime utcDate, out int counter, out short? storageId) {
            byte? lastPricingModel = null;
            var lastEndDate = DateTime.MinValue;
            counter = 0;
            storageId = null;

            foreach (var contract in query) {
                counter++;
                var end = contract.EndTime;
                var start = contract.StartTime;

                // Check for exact match
                if (start <= utcDate) {
                    if (utcDate <= end) {
                        lastPricingModel = contract.PricingModelId;
                        storageId = contract.StorageModelId;
                        break;
                    }
                    else if (end > lastEndDate) {
                        // Store the last end date and pricing model
                        lastEndDate = end;

                        lastPricingModel = contract.PricingModelId;
                        storageId = contract.StorageModelId;
                    }
                }
                else {
                    // No valid event found 
                    break;
                }
            }

            return lastPricingModel;
        }
    }
}
