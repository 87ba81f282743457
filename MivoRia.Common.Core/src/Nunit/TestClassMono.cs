using System;
namespace MivoRia.Common.Core.Nunit
{

	/// <summary>
	/// TestClassMono
	/// avoid reference base class in unit testing library project for the NUnit Testclass
	/// </summary>
	[AttributeUsage(AttributeTargets.Class,Inherited=true, AllowMultiple = false)]

	public class TestClassMono:Attribute
	{

		/// <summary>
		/// Initializes a new instance of the <see cref="MivoRia.Common.Core.Nunit.TestClassMono"/> class.
		/// </summary>
		public TestClassMono ()
		{
		}
		
	}
}
