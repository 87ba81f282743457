namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

/// <summary>
/// Shared switch of the tests subscription workers: while disabled they send no tests queries.
/// </summary>
public interface ITestsSubscriptionWorkerGateway
{
    bool Enabled { get; set; }
}
