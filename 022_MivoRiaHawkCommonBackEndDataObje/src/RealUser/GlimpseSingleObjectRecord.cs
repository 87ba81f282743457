using MivoRia.Common.Core.IO;
namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public class GlimpseSingleObjectRecord : BaseVersionedData
    {
        public GlimpseSingleObjectRecord() { }
        public GlimpseSingleObjectRecord(GlimpseDetailsRecord detailsRecord) { }
    }
}
