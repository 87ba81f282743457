namespace MivoRia.Hawk.Common.DataObjectsEF {
	using System;

	/// <summary>
	/// These names shadow the System.ComponentModel.DataAnnotations(.Schema) attributes inside this namespace; each hands its
	/// arguments to the real attribute it derives from, which EF Core maps by (KeyAttribute is sealed there, so [Key] stays a mark).
	/// </summary>
	public class DatabaseGeneratedAttribute : System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedAttribute {
		public DatabaseGeneratedAttribute() : base(System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption.Identity) { }

		public DatabaseGeneratedAttribute(DatabaseGeneratedOption option) : base((System.ComponentModel.DataAnnotations.Schema.DatabaseGeneratedOption)option) { }
	}

	public class ColumnAttribute : System.ComponentModel.DataAnnotations.Schema.ColumnAttribute {
		public ColumnAttribute() { }

		public ColumnAttribute(String name) : base(name) { }
	}

	public class KeyAttribute : Attribute {
		public KeyAttribute() { }
	}

	public class NotMappedAttribute : System.ComponentModel.DataAnnotations.Schema.NotMappedAttribute {
		public NotMappedAttribute() { }
	}

	public class TableAttribute : System.ComponentModel.DataAnnotations.Schema.TableAttribute {
		public TableAttribute(String name) : base(name) { }
	}
}
