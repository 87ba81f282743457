/*
 * Single read-only flag contract, letting callers ask any implementer whether IsSsl holds.
 */
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    public interface IIsSsl
    {
        bool IsSsl { get; }
    }
}
