/*
 * Maps rows of user_access_client_day holding a client id, visit and unique-visit counts and an
 * activity date; no column takes part in optimistic-concurrency checks.
 */
using System;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "user_access_client_day")]
	public class UserAccessClientDay
	{
		[Column(Name="client_id",DbType="INT",UpdateCheck=UpdateCheck.Never)]
		public int ClientId { get; set; }

		[Column(Name="visits",DbType="BIGINT", UpdateCheck=UpdateCheck.Never)]
		public long Visits { get; set; }

		[Column(Name="unique_visits",DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int UniqueVisits { get; set; }

		[Column(Name="activity_date",DbType="DATETIME",CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ActivityDate { get; set; }
	}
}
