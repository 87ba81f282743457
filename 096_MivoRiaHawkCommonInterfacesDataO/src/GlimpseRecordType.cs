/*
 * Lists record kinds; Details at zero is what an unset value reads.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum GlimpseRecordType
    {
        Details = 0,
        Match = 1,
        Mobile = 2,
        Flex = 3,
    }
}
