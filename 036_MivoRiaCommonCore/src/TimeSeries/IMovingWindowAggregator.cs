/*
 * Aggregator fed S values through Add and Remove that exposes a current T.
 */
namespace MivoRia.Common.Core.TimeSeries
{
    public interface IMovingWindowAggregator<S, T>
    {
        T CurrentValue { get; }

        void Add(S value);
        void Remove(S value);
    }
}
