using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// Relationship between a license (contract) and a shield
	/// </summary>
	[Table(Name="associated_internet_weather_license")]
	public class AssociatedInternetWeatherLicense : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		#region Identifiers
		/// <summary>
		/// The indetifier of the row. Mapped to the <c>id</c> column in the database.
		/// </summary>
		[Column (Name = "id", DbType="INT", IsPrimaryKey = true, IsDbGenerated = true, AutoSync = AutoSync.OnInsert)]
		public int Id {
			// Generated key. The audit log ID below returns this value, so it is 0 until insert.
			get;
			set;
		}

		/// <summary>
		/// The identifier of the business license (contract) to which the row is linked to. Mapped to the <c>business_license_contract_id</c> column in the database.
		/// </summary>
		[Column (Name = "business_license_contract_id", DbType="INT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public int BusinessLicenseContractId {
			get;
			set;
		}
		#endregion

		#region Identifiers
		/// <summary>
		/// The identifier of the type of service this mapping is for. Mapped to the <c>internet_service_type_id</c> column in the database.
		/// </summary>
		[Column (Name = "internet_service_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte InternetServiceTypeId {
			// Together with InternetServiceRegionId, this selects what the contract is licensed
			// for. Both are single bytes, 0 to 255.
			get;
			set;
		}

		/// <summary>
		/// The identifier of the service region this mapping is for. Mapped to the <c>internet_service_region_id</c> column in the database.
		/// </summary>
		[Column (Name = "internet_service_region_id", DbType="TINYINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte InternetServiceRegionId {
			get;
			set;
		}

		/// <summary>
		/// The current status for this mapping. Mapped to the <c>status_type_id</c> column in the database.
		/// </summary>
		[Column (Name = "status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		[DefaultValue((byte)0)]
		public byte StatusTypeId {
			// DefaultValue((byte)0) documents the default but does not set it. 0 comes from the
			// byte default.
			get;
			set;
		}
		#endregion

		#region ICreateDate
		/// <summary>
		/// The date of the row creation. Mapped to the <c>create_date</c> column in the database.
		/// </summary>
		[Column (Name = "create_date", DbType="DATETIME", IsDbGenerated = true, AutoSync = AutoSync.OnInsert, CanBeNull=false, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate
		{
			get;
			set;
		}

		/// <summary>
		/// The identifier of the Contact which created the associated internet weather license. Mapped to the <c>create_contact_id</c> column in the database.
		/// </summary>
		[Column (Name = "create_contact_id", DbType="INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId
		{
			get;
			set;
		}
		#endregion

		#region IChangeAndCreateDate
		/// <summary>
		/// The date of the last change made to the row. Mapped to the <c>change_date</c> column in the database.
		/// </summary>
		[Column(Name = "change_date", DbType="DATETIME", CanBeNull = false, UpdateCheck = UpdateCheck.Never)]
		public DateTime ChangeDate {
			// Not database-generated. Set it before insert or update, because default(DateTime) is
			// below the SQL DATETIME minimum.
			get;
			set;
		}

		/// <summary>
		/// The identifier of the account contact which was used in the last change to the row. Mapped to the <c>change_contact_id</c> column in the database.
		/// </summary>
		[Column(Name = "change_contact_id", DbType="INT", UpdateCheck = UpdateCheck.Never)]
		public int? ChangeContactId {
			get;
			set;
		}
		#endregion

		#region IDataObject
		/// <summary>
		/// Gets the audit log id
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				// Returns the row key as the audit log ID, widened from int to long.
				return Id;
			}
		}
		#endregion
	}
}
