/*
 * Parameter value kinds stored in one byte, numbered 1 to 3.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableApplicationParameterType : byte
    {
        String = 1,

        Int = 2,

        Bool = 3
    }
}
