/*
 * Holds a ContentZone and its ContentZoneRule together as two settable properties.
 */
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class ContentZoneQueryResult
    {
        public ContentZone ContentZone { get; set; }
        public ContentZoneRule ContentZoneRule { get; set; }
    }
}
