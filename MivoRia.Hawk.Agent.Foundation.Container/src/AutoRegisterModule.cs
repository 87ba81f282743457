/*
 * Base type for Autofac modules that Container registers automatically from nearby assemblies.
 */
using Autofac;

namespace MivoRia.Hawk.Agent.Foundation.Container
{
	public abstract class AutoRegisterModule : Module
	{
		protected AutoRegisterModule()
		{
		}
	}
}
