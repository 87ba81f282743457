/*
 * Step-level test results: each step exposes its actual run time, address, transaction step count
 * and a settable name, and links read-only to the next step, forming a chain.
 */
using System;
using System.Net;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Common
{
    public interface ITestResultsStepData : ITestResultsData
    {
        DateTime ActualRuntime { get; }
        IPAddress Address { get; }
        byte CountTransactionSteps { get; }
        string StepName { get; set; }
        ITestResultsStepData NextStepData {get;}
    }
}
