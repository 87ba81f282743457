using MivoRia.Hawk.Common.DataObjectsEF;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
	/// <summary>
	/// A simple class to hold the result of a query.
	/// </summary>
	public class CustomTestDataElementQueryResult {
		public CustomTestDataElement CustomTestDataElement { get; set; }
		/// <summary>
		/// Paired with the element above; both stay null until set, and nothing here checks they
		/// match.
		/// </summary>
		public CustomTestDataElementAssociation CustomTestDataElementAssoc { get; set; }
	}
}
