/*
 * Holds one city search result row with a country, an optional state and a city name; with no
 * Table attribute it is only filled from query results.
 */
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	public class CitySearch : IDataObject
	{
		#region IDataObject Members

		public long ChangeLogId
		{
			// Always returns -1 and ignores assignment, so search results carry no change log id.
			get { return -1; }
			set { }
		}
		#endregion
		[Column(Name = "id", DbType="INT", CanBeNull = false)]
		public int? Id { get; set; }

		[Column(Name = "country_name", DbType="NVARCHAR(255)", CanBeNull = false)]
		public string CountryName { get; set; }

		[Column(Name = "state_name", DbType = "NVARCHAR(255)", CanBeNull = true)]
		public string StateName { get; set; }

		[Column(Name = "city_name", DbType="NVARCHAR(255)", CanBeNull = false)]
		public string CityName { get; set; }
	}
}
