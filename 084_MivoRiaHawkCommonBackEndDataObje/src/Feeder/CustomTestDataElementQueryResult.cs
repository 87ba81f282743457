/*
 * Holds a CustomTestDataElement together with a CustomTestDataElementAssociation, each exposed as
 * a settable property.
 */
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class CustomTestDataElementQueryResult
    {
        public CustomTestDataElement CustomTestDataElement { get; set; }
        public CustomTestDataElementAssociation CustomTestDataElementAssoc { get; set; }
    }
}
