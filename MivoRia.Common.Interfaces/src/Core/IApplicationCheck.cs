/*
 * Records named check results, each optionally under a breakdown, as success flags or numbers.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public interface IApplicationCheck
    {
        void Add(string checkKey, bool isSuccess);
        void Add(string checkKey, string breakdown, bool isSuccess);
        void Add(string checkKey, double value);
        void Add(string checkKey, string breakdown, double value);
    }
}
