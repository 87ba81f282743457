using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// An application parameter as the machine feeder keeps it per application type: the
    /// validation rules of BaseAppParamData with no further per-object associations.
    /// </summary>
    public class AppParamData : BaseAppParamData
    {
        public AppParamData(ApplicationParameter appParam)
            : base(appParam)
        {
        }
    }
}
