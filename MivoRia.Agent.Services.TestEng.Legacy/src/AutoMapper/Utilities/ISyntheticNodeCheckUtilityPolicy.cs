/*
 * Declares an internal contract exposing a single get-only list of monitor types, with no other
 * members.
 */
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities
{
    internal interface ISyntheticNodeCheckUtilityPolicy
    {
        IList<AvailableMonitorType> DebugOnErrorMigratedMonitorList { get; }
    }
}
