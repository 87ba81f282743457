/*
 * Converts lists of test results paired with their TestInfo to and from a flat byte list.
 * Serialize takes the same tuple shape that Deserialize returns.
 */
using MivoRia.Agent.Monitor.Domain.Entities;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Legacy {
    internal interface ITestResultsSerializer {

        IReadOnlyList<System.Tuple<ITestResults, TestInfo>> Deserialize(IReadOnlyList<byte> resultsTuplesBytes);

        IReadOnlyList<byte> Serialize(IReadOnlyList<System.Tuple<ITestResults, TestInfo>> resultsTuples);
    }
}
