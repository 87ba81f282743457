/*
 * Maps a pull_api_consumer row for LINQ to SQL, holding key, secret and token strings, daily
 * limits, last-login and token-expiry dates, and audit columns. Its usage rows are exposed through
 * an EntitySet created in the constructor and linked by matching this Id to
 * PullApiUsage.PullApiConsumerId. Id and CreateDate are filled by the database on insert and read
 * back, and ChangeLogId reports Id widened to long.
 */
#region

using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data;
using System.Linq.Expressions;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.DataObjects
{
	[global::System.Data.Linq.Mapping.TableAttribute(Name="pull_api_consumer")]
	public class PullApiConsumer : IDataObject, IChangeAndCreateDate, ICreateDate
	{
		
		/// <summary>
		/// Created once in the constructor and never replaced, so LINQ to SQL attaches its deferred
		/// loader to this same instance.
		/// </summary>
		private EntitySet<PullApiUsage> _pullApiUsagesRef;

        public long ChangeLogId
        {
            get { return Id; }
        }
		
		/// <summary>
		/// Because the set exists from construction, PullApiUsages is never null, even on a new,
		/// unattached consumer; it stays empty until usages are added or loaded.
		/// </summary>
		public PullApiConsumer()
		{
			this._pullApiUsagesRef = new EntitySet<PullApiUsage>();
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="id", DbType="INT", IsPrimaryKey=true, IsDbGenerated=true, AutoSync=AutoSync.OnInsert)]
		public int Id
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="division_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public int DivisionId
		{
			get;
			set;
		} 
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="contact_id", DbType="INT", CanBeNull=false, UpdateCheck=UpdateCheck.Never)]
		public int ContactId
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="status_type_id", DbType="TINYINT", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public byte StatusTypeId
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="name", DbType="NVARCHAR(32)", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public string Name
		{
			get;
			set;
		}
		
		/// <summary>
		/// These three VARCHAR columns are non-Unicode and nullable; values longer than 32, 40 or
		/// 255 characters respectively fail on submit.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="consumer_key", DbType="VARCHAR(32)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string ConsumerKey
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="consumer_secret", DbType="VARCHAR(40)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string ConsumerSecret
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="consumer_token", DbType="VARCHAR(255)", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public string ConsumerToken
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="last_login_date", DbType="DATETIME", UpdateCheck=UpdateCheck.WhenChanged)]
		public DateTime? LastLoginDate
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="denormalized_allocated_ips", DbType="VARCHAR(2048)", UpdateCheck=UpdateCheck.WhenChanged)]
		public string DenormalizedAllocatedIps
		{
			get;
			set;
		}
		
		/// <summary>
		/// Both daily limits are nullable; null is stored as SQL NULL, and this class gives it no
		/// further meaning.
		/// </summary>
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="max_per_day", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int? MaxPerDay
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="max_per_day_v2", DbType="INT", CanBeNull=true, UpdateCheck=UpdateCheck.WhenChanged)]
		public int? MaxPerDayV2
		{
			get;
			set;
		}

		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_date", DbType="DATETIME", CanBeNull=false, UpdateCheck=UpdateCheck.WhenChanged)]
		public DateTime ChangeDate
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="change_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? ChangeContactId
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_date", DbType="DATETIME", CanBeNull=false, IsDbGenerated=true, AutoSync=AutoSync.OnInsert, UpdateCheck=UpdateCheck.Never)]
		public DateTime CreateDate
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="create_contact_id", DbType="INT", UpdateCheck=UpdateCheck.Never)]
		public int? CreateContactId
		{
			get;
			set;
		}
		
		[global::System.Data.Linq.Mapping.ColumnAttribute(Name="token_expiry_date", DbType="DATETIME", UpdateCheck=UpdateCheck.WhenChanged)]
		public DateTime? TokenExpiryDate
		{
			get;
			set;
		}
		
		/// <summary>
		/// OtherKey names PullApiUsage.PullApiConsumerId, so a usage whose consumer id is null
		/// belongs to no consumer's set; the setter copies the given items into the existing set
		/// with Assign instead of swapping the field.
		/// </summary>
		[global::System.Data.Linq.Mapping.AssociationAttribute(Storage="_pullApiUsagesRef", ThisKey="Id", OtherKey="PullApiConsumerId")]
		public EntitySet<PullApiUsage> PullApiUsages
		{
			get
			{
				return this._pullApiUsagesRef;
			}
			set
			{
				this._pullApiUsagesRef.Assign(value);
			}
		}
	}

}
