namespace MivoRia.Hawk.Common.DataObjectsEF {
	using System;

	/// <summary>
	/// The constructor arguments are discarded, so reflection can detect only that the attribute is
	/// present, not the option or name passed.
	/// </summary>
	public class DatabaseGeneratedAttribute : Attribute {
		public DatabaseGeneratedAttribute() { }

		public DatabaseGeneratedAttribute(DatabaseGeneratedOption option) { }
	}

	public class ColumnAttribute : Attribute {
		public ColumnAttribute() { }

		public ColumnAttribute(String name) { }
	}

	public class KeyAttribute : Attribute {
		public KeyAttribute() { }
	}

	public class NotMappedAttribute : Attribute {
		public NotMappedAttribute() { }
	}

	public class TableAttribute : Attribute {
		public TableAttribute() { }

		public TableAttribute(String name) { }
	}
}
