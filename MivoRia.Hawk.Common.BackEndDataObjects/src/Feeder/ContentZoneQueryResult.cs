using MivoRia.Hawk.Common.DataObjectsEF;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
	/// <summary>
	/// A simple class to hold the result of a query.
	/// </summary>
	public class ContentZoneQueryResult {
		public ContentZone ContentZone { get; set; }
		/// <summary>
		/// Rule paired with the zone above; both are null until assigned, unchecked.
		/// </summary>
		public ContentZoneRule ContentZoneRule { get; set; }
	}
}
