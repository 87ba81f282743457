/*
 * A capacity manager with logger-aware overloads that adds a strategy name and a RefreshCapacity
 * operation.
 */
namespace MivoRia.Agent.Services.TestEng.Library.Internal.BusinessObjects
{
    internal interface ICapacityStrategy : IContextLoggableCapacityManager
    {
        string StrategyName { get; }

        void RefreshCapacity();
    }
}
