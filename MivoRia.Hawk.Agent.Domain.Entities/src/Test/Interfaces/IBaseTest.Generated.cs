using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;


namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
	/// <summary>
	/// Groups settings, webhook publishing and management, each mapped from ISyntheticNodeTest.
	/// </summary>
	[SourceEntityMapping(typeof(ISyntheticNodeTest))]
	public interface IBaseTest
	{
		/// <summary>
		/// Represents Indicates which Testing Profile are associated with the Test.
		/// </summary>
		[SourceEntityMapping(typeof(ISyntheticNodeTest))]
		ITestSettings Test { get; }

		/// <summary>
		/// Mapped from ISyntheticNodeTest with no property name.
		/// </summary>
		[SourceEntityMapping(typeof(ISyntheticNodeTest))]
		IWebHookPublishSettings WebHookPublishSettings { get; }

		/// <summary>
		/// Mapped from ISyntheticNodeTest with no property name.
		/// </summary>
		[SourceEntityMapping(typeof(ISyntheticNodeTest))]
		ITestManagement TestManagement { get; }
	}
}
