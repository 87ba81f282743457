using MivoRia.Common.Core.Threading;
namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    public class TestQueueJob : Job
    {
    }
}
