/*
 * Holds the results of one custom command run (its output, return code and timing) as a metric
 * item. It exposes them through MetricData under cp-shell.results keys, next to whatever the base
 * class supplies. Values arrive through With, either directly or through Accept from a script
 * execution result.
 */
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Agent.Monitor.Plugins.ProcessHandler.Entities;
using MivoRia.Agent.Monitor.Sdk.Entities;

namespace MivoRia.Agent.Monitor.Plugins.CustomTestMonitor.Entities
{
    internal class CustomMetrics : MetricItem
    {
        public string CommandExecutionOutput { get; set; }

        public uint? CommandReturnCode { get; set; }

        public TimeFrame CommandExecutionTiming { get; set; } = TimeFrame.Invalid;

        public override IReadOnlyDictionary<string, object> MetricData
        {
            get
            {
                // Entries are added only while MetricsStore is still null, so fields changed after
                // the store exists are not added by this getter.
                if (MetricsStore == null)
                {
                    // The base getter is relied on to create and fill MetricsStore; without this
                    // call the indexing below would run against null.
                    _ = base.MetricData;

                    // An empty output string is treated like a missing one and gets no entry.
                    if (!string.IsNullOrEmpty(CommandExecutionOutput))
                    {
                        MetricsStore["cp-shell.results.command-execution-output"] = CommandExecutionOutput;
                    }

                    if (!CommandExecutionTiming.IsInvalid)
                    {
                        MetricsStore["cp-shell.results.command-execution-time"] = CommandExecutionTiming;
                    }

                    if (CommandReturnCode.HasValue)
                    {
                        MetricsStore["cp-shell.results.command-return-code"] = CommandReturnCode;
                    }
                }

                return (IReadOnlyDictionary<string, object>)MetricsStore;
            }
        }

        public static CustomMetrics Create()
        {
            return new CustomMetrics();
        }

        public CustomMetrics With(string commandOutput = null, uint? commandReturnCode = null, TimeFrame? commandTiming = null, string errorCode = null)
        {
            // A null argument keeps the current value, so With cannot clear a field;
            // With(commandReturnCode: 0) does set 0 because 0 is not null.
            CommandExecutionOutput = commandOutput ?? CommandExecutionOutput;
            CommandReturnCode = commandReturnCode ?? CommandReturnCode;

            CommandExecutionTiming = commandTiming ?? CommandExecutionTiming;
            ErrorCode = errorCode ?? ErrorCode;
            return this;
        }

        internal void Accept(ScriptExecuteResult result)
        {
            // Timing is passed as null, so any timing set earlier is kept; a null standard output
            // likewise leaves the previous output in place.
            With(commandOutput: result.StdOutput, commandReturnCode: result.ScriptExitCode, commandTiming: null, errorCode: result.CommandErrorCode);
        }
    }
}
