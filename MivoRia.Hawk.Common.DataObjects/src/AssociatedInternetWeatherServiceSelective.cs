using System;
using System.Data.Linq.Mapping;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// Relation between a service selective and a shield
	/// </summary>
	[Table(Name="associated_internet_weather_service_selective")]
	public class AssociatedInternetWeatherServiceSelective : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		#region Identifiers
		/// <summary>
		/// The indetifier of the row. Mapped to the <c>id</c> column in the database.
		/// </summary>
		[Column (Name = "id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync = AutoSync.OnInsert)]
		public int Id {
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
		/// The identifier of the internet service this mapping is for. Mapped to the <c>internet_service_id</c> column in the database.
		/// </summary>
		[Column (Name = "internet_service_id", DbType="SMALLINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public short InternetServiceId {
			// SMALLINT maps to short, so the service IDs range from -32768 to 32767.
			get;
			set;
		}

		/// <summary>
		/// The current status for this mapping. Mapped to the <c>status_type_id</c> column in the database.
		/// </summary>
		[Column (Name = "status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck = UpdateCheck.WhenChanged)]
		public byte StatusTypeId {
			// No DefaultValue here. An unset status stays 0 from the byte default.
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
			// The caller must set this on every write. The default value is outside the SQL
			// DATETIME range.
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

		/// <summary>
		/// The date of the row creation. Mapped to the <c>create_date</c> column in the database.
		/// </summary>
		[Column (Name = "create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync = AutoSync.OnInsert, UpdateCheck = UpdateCheck.Never)]
		public DateTime CreateDate
		{
			// Filled by the database on insert and synced back.
			get;
			set;
		}

		/// <summary>
		/// The identifier of the Contact which created the row. Mapped to the <c>create_contact_id</c> column in the database.
		/// </summary>
		[Column (Name = "create_contact_id", DbType="INT", UpdateCheck = UpdateCheck.Never)]
		public int? CreateContactId
		{
			get;
			set;
		}
		#endregion

		#region IDataObject
		/// <summary>
		/// The audit Id to which this played a part
		/// </summary>
		public long ChangeLogId
		{
			get
			{
				// The audit ID is the generated key. It is 0 before the row is inserted.
				return Id;
			}
		}
		#endregion
	}
}
