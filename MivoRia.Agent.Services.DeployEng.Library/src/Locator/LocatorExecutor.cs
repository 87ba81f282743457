/*
 * Runs a chain of locator tasks in order. For each platform action of a task it resolves an
 * IExecutor from the component context, passing the action's id and parameters, and runs it. It
 * then follows NextLocatorTask until the chain ends.
 */
using Autofac;
using MivoRia.Agent.Services.DeployEng.Library.Internal.Interfaces;
using System;

namespace MivoRia.Agent.Services.DeployEng.Library.Internal.Locator
{
    internal class LocatorExecutor : ILocatorExecutor
    {
        protected virtual IComponentContext _ComponentContext { get; set; }

        public LocatorExecutor(IComponentContext componentContext)
        {
            _ComponentContext = componentContext;
        }

        public virtual void Execute(ILocatorTask locatorTask)
        {
            if(locatorTask == null)
            {
                throw new ArgumentNullException(nameof(locatorTask));
            }
            try
            {
                // Execute any previous locator tasks
                do
                {
                    // Execute all the platform actions
                    foreach (var action in locatorTask.PlatformActions)
                    {
                        // The names id and parameters must match the constructor of the registered
                        // executor. An exception from resolving or executing stops the walk and
                        // propagates, and tasks not yet reached keep their links.
                        var executor = _ComponentContext.Resolve<IExecutor>(new NamedParameter("id", action.Id), new NamedParameter("parameters", action.Parameters));
                        executor.Execute();
                    }
                    var nextLocatorTask = locatorTask.NextLocatorTask;
                    // Since tasks were just consumed -- destroy the link
                    locatorTask.NextLocatorTask = null;
                    locatorTask = nextLocatorTask;
                } while (locatorTask != null);
            }
            catch(Exception)
            {
                throw;
            }
        }
    }
}
