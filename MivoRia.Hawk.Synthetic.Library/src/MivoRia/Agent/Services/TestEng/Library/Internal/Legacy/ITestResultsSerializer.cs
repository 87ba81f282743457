/*
 * Internal contract that turns a list of test results, each paired with its test info, into a byte
 * list and back. The types of the two methods mirror each other.
 */
using System;
using MivoRia.Agent.Monitor.Domain.Entities;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Legacy
{
    internal interface ITestResultsSerializer
    {
        IReadOnlyList<byte> Serialize(IReadOnlyList<Tuple<ITestResults, TestInfo>> resultsTuples);

        IReadOnlyList<Tuple<ITestResults, TestInfo>> Deserialize(IReadOnlyList<byte> resultsTuplesBytes);
    }
}
