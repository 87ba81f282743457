/*
 * Declares a single ValidateVersion call that takes and returns nothing.
 */
namespace MivoRia.Common.Interfaces.Core
{
    public interface IVersionValidator
    {
        void ValidateVersion();
    }
}
