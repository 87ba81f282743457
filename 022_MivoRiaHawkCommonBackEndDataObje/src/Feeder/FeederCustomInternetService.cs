using MivoRia.Common.Core.IO;
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederCustomInternetService : BaseVersionedDataAutoMember
    {
    }
}
