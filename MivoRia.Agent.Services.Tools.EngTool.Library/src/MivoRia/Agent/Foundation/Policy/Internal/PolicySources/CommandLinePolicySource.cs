/*
 * Provides policy values read from the command line, marked with the command-line source priority.
 * On the first call it parses the arguments into chunks and maps each chunk to a policy type and
 * its properties. The argument processor then turns each argument into one key and value. The
 * resulting dictionary is cached for later calls. Any failure is written out and rethrown as
 * InvalidDataException, and a failure while arguments are present ends the process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Autofac;
using MivoRia.Agent.Foundation.Policy.Attributes;
using MivoRia.Agent.Foundation.Policy.Interfaces;
using MivoRia.Agent.Services.Tools.EngTool.Library.Interfaces;
using MivoRia.Agent.Services.Tools.EngTool.Library.Internal;
using MivoRia.Agent.Services.Tools.EngTool.Library.Writer;

namespace MivoRia.Agent.Foundation.Policy.Internal.PolicySources
{
    [PolicySourcePriority(Attributes.PolicySourcePriority.CommandLine)]
    internal class CommandLinePolicySource : IPolicySource
    {
        /// <summary>
        /// This stays null until a call succeeds, and after that every call returns the same
        /// dictionary.
        /// </summary>
        private IReadOnlyDictionary<string, string> _policyConfig;

        private IWriter Writer { get; }
        private ICommandLineParser CommandLineParser { get; }
        private IChunkTypePolicyMapper ChunkTypePolicyMapper { get; }
        private ICommandLineArgumentProcessor CommandLineArgumentProcessor { get; }
        private ICommandLineArguments CommandLineArguments { get; }


        public CommandLinePolicySource(IWriter writer, ICommandLineParser commandLineParser,
            IChunkTypePolicyMapper chunkTypePolicyMapper, ICommandLineArgumentProcessor commandLineArgumentProcessor, ICommandLineArguments commandLineArguments)
        {
            Writer = writer;
            CommandLineParser = commandLineParser;
            ChunkTypePolicyMapper = chunkTypePolicyMapper;
            CommandLineArgumentProcessor = commandLineArgumentProcessor;
            CommandLineArguments = commandLineArguments;
        }

        public IReadOnlyDictionary<string, string> GetPolicyConfiguration()
        {
            if (_policyConfig != null)
                return _policyConfig;

            // It starts empty, so the finally block can tell whether parsing produced any values.
            IReadOnlyDictionary<string, string> cfg = new Dictionary<string, string>();
            try
            {
                var policyConfig = new Dictionary<string, string>();
                IReadOnlyDictionary<ChunkType, IReadOnlyList<string>> parsedArgs = CommandLineParser.Parse();
                IReadOnlyDictionary<KeyValuePair<System.Type, IEnumerable<PropertyInfo>>, IReadOnlyList<string>> parsedPolicyArgs =
                    ChunkTypePolicyMapper.GetChuckTypePolicy(parsedArgs);

                foreach (var kvp in parsedPolicyArgs)
                {
                    // The index restarts at 0 for each chunk and is passed by reference, so the
                    // processor can move it while reading that chunk's arguments.
                    int index = 0;
                    foreach (string argument in kvp.Value)
                    {
                        var helpResult = CommandLineArgumentProcessor.ArgumentProcesser(kvp.Key.Value, argument, ref index);
                        // Each key may appear only once across all chunks; a repeat throws, and
                        // the catch below wraps it.
                        if (!policyConfig.TryAdd(helpResult.Key, helpResult.Value))
                        {
                            throw new InvalidOperationException(helpResult.Key + " key already exists!");
                        }
                    }
                }

                cfg = policyConfig;
            }
            catch (Exception e)
            {
                Writer.WriteLine($"Issue while parsing command line arguments {nameof(CommandLinePolicySource)}: {e}");
                // The original exception becomes the inner exception after the writer has printed
                // it in full.
                throw new InvalidDataException($"Issue while parsing command line arguments {nameof(CommandLinePolicySource)}", e);
            }
            finally
            {
                // This runs on success and failure. Each parsed argument adds a key, so cfg stays
                // empty only after an exception. With arguments beyond the program name, the
                // process then exits with -1 and the exception never reaches the caller. With the
                // program name alone, the mapper rejects the empty chunk set and the exception
                // does propagate.
                if (cfg.Count == 0 && CommandLineArguments.Arguments.Count > 1)
                {
                    Environment.Exit(-1);
                }
            }

            // This is reached only on success, so failures are not cached and a later call parses
            // again.
            _policyConfig = cfg;
            return cfg;
        }
    }
}
