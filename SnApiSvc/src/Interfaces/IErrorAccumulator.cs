/*
 * Error list: callers add entries to Errors, and GetErrors yields the list for a response, as
 * SimpleInternalErrorHandler does.
 */
using MivoRia.Hawk.Agent.Service.Api.Models;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Service.Api.Interfaces
{
    public interface IErrorAccumulator
    {
        IList<ErrorEntry> Errors { get; }
        IList<ErrorEntry> GetErrors();
    }
}
