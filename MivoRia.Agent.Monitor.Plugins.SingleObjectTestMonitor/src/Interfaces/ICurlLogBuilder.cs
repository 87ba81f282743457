/*
 * Chainable string builder: Append and Clear return the builder itself, and ToString can return a
 * substring range.
 */
namespace MivoRia.Agent.Monitor.Plugins.SingleObjectTestMonitor.Interfaces
{
    internal interface ICurlLogBuilder
    {
        int Length { get; }

        ICurlLogBuilder Append(string message);

        ICurlLogBuilder Clear();

        string ToString();

        string ToString(int startIndex, int length);
    }
}
