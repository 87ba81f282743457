/*
 * Lists post body formats; Csv is 4, placed after Custom at 3.
 */
namespace MivoRia.Agent.Domain.Entities.Hawk.Enumerations {
	public enum AvailableApiPostFormatType {
		None,
		Json,
		Xml,
		Custom,
		Csv
	}
}
