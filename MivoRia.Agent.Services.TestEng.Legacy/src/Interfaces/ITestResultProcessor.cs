using System.Collections.Generic;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using System;

namespace MivoRia.Agent.Services.TestEng.Legacy.Interfaces
{
    /// <summary>
    /// Turns a finished test envelope into results, capture data and test, then runs end-of-test
    /// processing and queuing on them. The tuple from the first method holds exactly the three
    /// arguments the second method expects, so a caller would run them in that order. Capture file
    /// data is keyed by a byte in a sorted dictionary, so entries stay ordered by key, for example
    /// 0, 1, 2.
    /// </summary>
    public interface ITestResultProcessor
    {
        /// <summary>
        /// Processes the test engine results of the envelope into the results, the capture file data
        /// and the test they belong to.
        /// </summary>
        Tuple<Results, SortedDictionary<byte, CaptureFileData>, SyntheticNodeTest> DoTestEngResultsProcessing(ITestEnvelope testEnvelope, TestInfo testInfo, ILogger log);

        /// <summary>
        /// This performs the 'post test-end' message processing duties. This includes the cookie cache processing as well as
        /// the cross division image data updates.
        /// <para />The CC cookie cache processing typically includes a <see cref="SyntheticNodeTest.Uses"/> collection.  The
        /// processing takes the <see cref="Uses"/> collection and updates the cook cache from the usage collection (typically
        /// 1 to 10 items are in the usage collection).
        /// <para />The cross division image data updates allows images that are cross-division (webcomponents like) can have
        /// the save graphics data from one test to the next.  The CC uses message sequence id to order the cross-product
        /// division snapshot-graphics (review the SpritesData and CachedFileNameMap dictionaires).
        /// </summary>
        void DoTestEngEndTestProcessingAndQueuing(Results results, SortedDictionary<byte, CaptureFileData> captureDataDict, SyntheticNodeTest test);
    }
}
