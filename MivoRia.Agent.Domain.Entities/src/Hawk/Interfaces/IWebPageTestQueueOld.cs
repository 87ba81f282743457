/*
 * Describes a queue for one synthetic location: a list of IWebPageTestRunData entries and a
 * string-keyed dictionary of running entries. One interface exposes them read-only, and the other
 * has replaceable IList and IDictionary members.
 */
using System.Collections.Generic;

namespace MivoRia.Agent.Domain.Entities.Hawk.Interfaces {
    public interface IWebPageTestQueueOld {
        IReadOnlyDictionary<string, IWebPageTestRunData> RunningTests { get; }
        int SyntheticLocationId { get; }
        IReadOnlyList<IWebPageTestRunData> TestData { get; }
        byte Version { get; }
    }

    public interface IWebPageTestQueueOldMutable {
        IDictionary<string, IWebPageTestRunData> RunningTests { get; set; }
        int SyntheticLocationId { get; set; }
        IList<IWebPageTestRunData> TestData { get; set; }
        byte Version { get; set; }
    }
}
