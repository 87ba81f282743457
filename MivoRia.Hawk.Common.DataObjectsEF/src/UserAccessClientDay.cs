/*
 * Maps rows of user_access_client_day, a keyless table of per-client visit counts with an
 * ActivityDate. Unlike the report classes, no property here normalizes its date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.Configuration;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjectsEF
{
    [Table("user_access_client_day")]
    [Keyless]
    public class UserAccessClientDay
    {
        [Column("client_id")]
        public int ClientId { get; set; }
        /// <summary>
        /// Visits is a long while UniqueVisits is an int, so only the total count has 64-bit range.
        /// </summary>
        [Column("visits")]
        public long Visits { get; set; }
        [Column("unique_visits")]
        public int UniqueVisits { get; set; }

        [Column("activity_date")]
        public DateTime ActivityDate { get; set; }
    }
}
