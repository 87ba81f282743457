namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
	/// <summary>
	/// Setter counterpart of IAdditionalConfigurationDataFeature; it carries no mapping attribute.
	/// </summary>
	[CpAddon]
	public interface IAdditionalConfigurationDataFeatureMutable
	{
		/// <summary>
		/// Represents an HTTP POST-specific data or additional data on the associated test
		/// overload the IZTestInfo AdditionalConfigData field    
		/// </summary>
		string AdditionalConfigurationData { get; set; }
	}
}
