/*
 * Response shape the models return: a results dictionary and an error list, which only code in
 * this assembly can set.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using System.Collections.Generic;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class Results : IResults
    {
        public IList<ErrorEntry> errors
        {
            get; internal set;
        }

        public Dictionary<string, object> results
        {
            get; internal set;
        }
    }
}
