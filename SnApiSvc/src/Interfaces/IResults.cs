/*
 * A model call's outcome: a list of ErrorEntry errors beside a dictionary of result values keyed
 * by name.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Service.Api.Models;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface IResults
    {
        IList<ErrorEntry> errors { get; }
        Dictionary<string, object> results { get; }
    }
}
