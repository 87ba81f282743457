/*
 * Contract for a listener that offers only Start and Stop operations.
 */
namespace MivoRia.Hawk.Synthetic.Library.BusinessObjects
{
    public interface IHarmonyTestListener
    {
        void Start();
        void Stop();
    }
}
