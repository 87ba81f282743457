/*
 * Holds short internet-service ids both as a List and as a HashSet, with methods that add one id
 * or a sequence.
 */
using System.Collections.Generic;

namespace MivoRia.Common.Interfaces.Core
{
    public interface IHasInternetServices
    {
        List<short> InternetServicesUsed { get; set; }
        HashSet<short> SetInternetServicesUsed { get; set; }
        void AddInternetServiceUsed(short foundInternetServiceId);
        void AddInternetServicesUsed(IEnumerable<short> foundInternetServices);
    }
}
