using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
	/// <summary>
	/// Maps one property from ISyntheticNodeTest by name, so renaming that member breaks the
	/// mapping.
	/// </summary>
	[CpAddon]
	[SourceEntityMapping(typeof(ISyntheticNodeTest))]
	public interface IAdditionalConfigurationDataFeature
	{
		/// <summary>
		/// Represents an HTTP POST-specific data or additional data on the associated test
		/// overload the IZTestInfo AdditionalConfigData field    
		/// </summary>
		[SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "AdditionalConfigurationData")]
		string AdditionalConfigurationData { get; }
	}
}
