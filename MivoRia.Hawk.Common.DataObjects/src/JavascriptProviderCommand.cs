/*
 * Maps javascript_provider_command rows to a caller-assigned byte id and a required name; unlike
 * most entities here, it implements no interface.
 */
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace MivoRia.Hawk.Common.DataObjects
{
	[Table(Name = "javascript_provider_command")]
	public class JavascriptProviderCommand
	{
		[Column(Name = "id", DbType = "TINYINT", IsPrimaryKey = true, IsDbGenerated = false)]
		public byte Id { get; set; }
		
		[Column(Name = "name", DbType = "VARCHAR(64)", CanBeNull = false, UpdateCheck = UpdateCheck.WhenChanged)]
		public string Name { get; set; }

	}
}
