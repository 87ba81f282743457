/*
 * Holds a test, its results and a private copy of the context settings. It exposes a read-only
 * face and a mutable face over the same objects, so edits made through ITestEnvelopeMutable are
 * seen by readers of ITestEnvelope.
 */
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Services.Messages.Interfaces;

namespace MivoRia.Agent.Services.Messages.Models;

internal class TestEnvelope : ITestEnvelope, ITestEnvelopeMutable
{

    protected Dictionary<string, string> ContextSettingsMutable { get; private set; } = null!;

    IDictionary<string, string> ITestEnvelopeMutable.ContextSettings => ContextSettingsMutable;

    public IReadOnlyDictionary<string, string> ContextSettings
    {
        get => ContextSettingsMutable;
        // Copies the pairs into a new dictionary that uses the default string comparer, so later
        // changes to the caller's map never show here; a null value throws from Select.
        set =>  ContextSettingsMutable = new Dictionary<string,string>(value.Select(kvp_ => kvp_).ToDictionary(kvp_ => kvp_.Key, kvp_ => kvp_.Value));
    }
    public IBaseTest Test { get; set; } = null!;

    IBaseTest ITestEnvelopeMutable.Test { get => Test; set => Test = value; }

    public ITestResults TestResults { get; set; } = null!;

    ITestResults ITestEnvelopeMutable.TestResults { get => TestResults; set => TestResults = value; }

    /// <summary>
    /// Leaves ContextSettings null until it is set.
    /// </summary>
    public TestEnvelope() { }

    public TestEnvelope(IReadOnlyDictionary<string, string> contextSettings, IBaseTest test)
    {
        ContextSettings = contextSettings;
        Test = test;
    }


}
