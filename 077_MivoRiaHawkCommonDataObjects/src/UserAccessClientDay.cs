/*
 * Maps user_access_client_day rows, each holding a client's visit total and unique-visit count for
 * one activity date.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
    [Table(Name = "user_access_client_day")]
    public class UserAccessClientDay
    {
        [Column(Name = "client_id", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int ClientId { get; set; }

        /// <summary>
        /// Visits is BIGINT and Int64 while UniqueVisits is INT, so the total can exceed
        /// int.MaxValue (2,147,483,647) but the unique count cannot.
        /// </summary>
        [Column(Name = "visits", DbType = "BIGINT", UpdateCheck = UpdateCheck.Never)]
        public Int64 Visits { get; set; }

        [Column(Name = "unique_visits", DbType = "INT", UpdateCheck = UpdateCheck.Never)]
        public int UniqueVisits { get; set; }

        [Column(Name = "activity_date", DbType = "DATETIME", UpdateCheck = UpdateCheck.Never, CanBeNull = false)]
        public DateTime ActivityDate { get; set; }
    }
}
