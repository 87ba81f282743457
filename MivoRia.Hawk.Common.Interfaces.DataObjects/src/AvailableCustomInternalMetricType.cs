/*
 * Custom internal metric kinds, coded 0 to 4, with None at 0.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
public enum AvailableCustomInternalMetricType
{
None = 0, 
Counter = 1, 
TimeOffset = 2, 
Meter = 3, 
Incrementer = 4
}
}
