using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	/// <summary>
	/// A global isp search.
	/// </summary>
	public class GlobalIspSearch : IDataObject
	{
		/// <summary>
		/// Gets or sets the change log identifier.
		/// </summary>
		/// <value>   The identifier of the change log. </value>
		public long ChangeLogId
		{
			// This search result has no change-log row of its own. Reads always give -1.
			get
			{
				return -1;
			}
			// Writes are discarded, so assigning a value never changes what ChangeLogId returns.
			set { }
		}

		/// <summary>
		/// Gets or sets the id parameter.
		/// </summary>
		/// <value>   Identifier for the id. </value>
		[Column( Name = "id", DbType = "INT", CanBeNull = false)]
		public int Id { get; set; }

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>   The name. </value>
		[Column( Name = "name", DbType = "NVARCHAR(255)", CanBeNull = false)]
		public string Name { get; set; }
	}
}
