/*
 * Average measurement adding an aggregate call that pairs each amount with an integer weight.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Measurements
{
    public interface IWeightedAverageMeasurement : IAverageMeasurement
    {
        void Aggregate(double amount, int weight);
    }
}
