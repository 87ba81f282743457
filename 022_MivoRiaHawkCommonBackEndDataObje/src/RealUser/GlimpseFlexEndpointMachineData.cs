using MivoRia.Common.Core.IO;
namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public class GlimpseFlexEndpointMachineData : BaseVersionedDataAutoMember
    {
        public GlimpseFlexEndpointMachineData() { }
    }
}
