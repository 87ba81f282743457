// The project writes no assembly attributes of its own (GenerateAssemblyInfo is off): 086's DnsTraceResultsJob
// overrides BaseJob.Close, which is internal, through this library's BaseResultsJob.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("MivoRia.Agent.Services.TestEng.Legacy")]
