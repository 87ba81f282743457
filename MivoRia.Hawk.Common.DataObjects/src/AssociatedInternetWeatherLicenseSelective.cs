using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// Maps one row of the selective internet weather licence table. The key and the creation date
	/// are set by the database on insert, and the change date and contact columns are skipped in
	/// LINQ to SQL's optimistic concurrency check, so only business columns can cause an update
	/// conflict.
	/// </summary>
	[Table(Name = "associated_internet_weather_license_selective")]
	public class AssociatedInternetWeatherLicenseSelective : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		#region Columns
		/// <summary>Internet Weather Selective License - primary key</summary>
		[Column(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync= AutoSync.OnInsert)]
		public int Id { get; set; }

		/// <summary>Associated license information - foreign key business license conract</summary>
		[Column(Name="business_license_contract_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int BusinessLicenseContractId { get; set; }

		/// <summary>Selective associated license quantity</summary>
		[Column(Name="license_quantity", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte LicenseQuantity { get; set; }

		/// <summary>Whether ISP selection is enabled</summary>
		[Column(Name="isp_enabled", DbType="BIT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public bool IspEnabled { get; set; }

		/// <summary>Contains pipe-concatenated list of selected region IDs belonging to ISP.</summary>
		[Column(Name="denormalized_region_ids", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string DenormalizedRegionIds { get; set; }

		/// <summary>Record identifier date</summary>
		[Column(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public DateTime ChangeDate { get; set; }

		/// <summary>Contains contact id of the record change modifying agent</summary>
		[Column(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? ChangeContactId { get; set; }

		/// <summary>Record creation date</summary>
		[Column(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate { get; set; }

		/// <summary>Contains contact id of the agent creating this record</summary>
		[Column(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? CreateContactId { get; set; }
		#endregion

		#region Implicit interface members

		#region IChangeLogId Members

		/// <summary>
		/// The int key is widened to long. Because Id is generated on insert, this value is zero
		/// until SubmitChanges has run.
		/// </summary>
		public long ChangeLogId
		{
			// Widening from int never loses data, so the change log id always equals the primary
			// key.
			get { return Id; }
		}

		#endregion
		
		#endregion
	}
}
