/*
 * Lists test folder kinds numbered from one, so zero matches no member.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableTestFolderType
    {
        Synthetic = 1,
        Wpt = 2
    }
}
