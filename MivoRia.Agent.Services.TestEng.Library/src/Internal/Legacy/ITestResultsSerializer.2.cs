using MivoRia.Agent.Monitor.Domain.Entities;
using System;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Legacy
{
    /// <summary>
    /// Notes:
    /// To decouple MivoRia.Agent.Services.TestEng.Library from the legacy lib, this class is
    /// implemented in MivoRia.Agent.Services.TestEng.Legacy as TestResultsSerializerImpl and
    /// is injected in us via DI in the TestEng service Startup file.
    /// </summary>
    internal interface ITestResultsSerializer
    {
        /// <summary>
        /// Packs result and test info pairs into one byte payload. Deserialize should reverse it.
        /// </summary>
        IReadOnlyList<byte> Serialize(IReadOnlyList<Tuple<ITestResults, TestInfo>> resultsTuples);

        /// <summary>
        /// Rebuilds the pairs from bytes produced by Serialize.
        /// </summary>
        IReadOnlyList<Tuple<ITestResults, TestInfo>> Deserialize(IReadOnlyList<byte> resultsTuplesBytes);
    }
}
