using Autofac;
using MivoRia.Agent.Services.TestEng.Legacy.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal;

//**************************************************************************
/// <summary>
/// This is thread safe to use, but only intended to instantiate a new single instance
/// per call within a single-thread.
/// </summary>
internal class GlobalObjectFactory: INotifyNetworkOutageFactory,
	INetworkOutageDetectorFilterFactory
{
	//-----------------------------------------------------------------------
	#region Constructors

	//---
	/// <summary>
	/// Constructor
	/// </summary>
	public GlobalObjectFactory( ILifetimeScope scope)
	{
		Scope = scope;
	}
	#endregion

	//-----------------------------------------------------------------------
	#region Variables and Properties

	protected ILifetimeScope Scope { get; }
	#endregion

	//-----------------------------------------------------------------------
	#region Network Outage Detector Filter

	//---
	ITestResultsFilter INetworkOutageDetectorFilterFactory.Create()
	{
		// Each call resolves from the scope given to the constructor, so the registration's
		// lifetime decides whether the same filter comes back.
		return Scope.Resolve<ITestResultsFilter>();
	}
	#endregion

	//-----------------------------------------------------------------------
	#region Notify Network Outage

	//---
	INotifyNetworkOutage2 INotifyNetworkOutageFactory.Create()
	{
		// Instances are owned by that scope; disposing the scope disposes any disposable instances
		// it created.
		return Scope.Resolve<INotifyNetworkOutage2>();
	}
	#endregion
}
