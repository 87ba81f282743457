/*
 * Part of a partial HawkDataContext that implements IHawkDataContext, taking a connection and
 * exposing a settable command timeout.
 */
namespace MivoRia.Hawk.Common.DataObjectsEF {
	using System;
	using System.Data;

	public partial class HawkDataContext : IHawkDataContext {
		#region Public Constructors

		public HawkDataContext(IDbConnection connection) { }

		#endregion Public Constructors

		#region Public Properties

		/// <summary>
		/// Holds zero until a caller sets it.
		/// </summary>
		public Int32 CommandTimeout { get; set; }

		#endregion Public Properties
	}
}
