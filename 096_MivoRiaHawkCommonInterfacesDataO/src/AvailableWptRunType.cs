/*
 * Lists WPT run kinds; None at zero is the unset default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableWptRunType
    {
        None = 0,
        FirstView = 1,
        RepeatView = 2,
        Lighthouse = 3,
    }
}
