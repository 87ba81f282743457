namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
	// Comment: ExtendedAttributes = <<None>>
	public interface IBaseTestMutable
	{
		/// <summary>
		/// Represents Indicates which Testing Profile are associated with the Test.
		/// </summary>
		ITestSettings Test { get; set; }

		/// <summary>
		/// Setter counterpart with no mapping attributes.
		/// </summary>
		IWebHookPublishSettings WebHookPublishSettings { get; set; }

		/// <summary>
		/// Replaces the whole management object.
		/// </summary>
		ITestManagement TestManagement { get; set; }
	}
}
