/*
 * A single alert type, Synthetic, valued 1; no member has the value 0.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableDivisionWideAlertType
    {
        Synthetic = 1
    }
}
