/*
 * Holds active tests grouped by a string key, each group mapping test ids to tests. The outer
 * dictionary is created once, and the property exposes it without a setter.
 */
using System.Collections.Generic;
using MivoRia.Hawk.Agent.Service.Api.Interfaces;

namespace MivoRia.Hawk.Agent.Service.Api.Models
{
    public class TestTransactionSharedState
    {
        public Dictionary<string, IDictionary<ITestId, ITest>> ActiveTests { get; } =
            new Dictionary<string, IDictionary<ITestId, ITest>>();
    }
}
