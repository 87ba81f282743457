/*
 * Splits the process's arguments into ordered chunks: an optional EngTool option, a context that
 * must name a microservice, a command name, and then the command's options. Parse walks the
 * arguments once as a small state machine in which each chunk's case sets the state for the next
 * argument. CommandLinePolicySource calls Parse and hands the chunks to ChunkTypePolicyMapper.
 * Only chunk types that received an argument appear in the result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Agent.Services.Tools.EngTool.Library.Interfaces;
using MivoRia.Agent.Services.Tools.EngTool.Library.Internal;

namespace MivoRia.Agent.Services.Tools.EngTool.Library
{
    internal class CommandLineParser : ICommandLineParser
    {
        private ICommandLineArguments CommandLineArguments { get; }
        private ICommandContextDiscoverer CommandContextDiscoverer { get; }

        public CommandLineParser(ICommandLineArguments commandLineArguments, ICommandContextDiscoverer commandContextDiscoverer)
        {
            CommandLineArguments = commandLineArguments;
            CommandContextDiscoverer = commandContextDiscoverer;
        }


        /// <summary>
        /// Parses the command line arguments to <see cref="ChunkType"/>
        /// </summary>
        /// <returns></returns>
        /// <exception cref="InvalidDataException"></exception>
        /// <exception cref="NotSupportedException"></exception>
        public IReadOnlyDictionary<ChunkType, IReadOnlyList<string>> Parse()
        {
            var commandLineArgs = CommandLineArguments.Arguments;
            // With only the program name the list is not empty, so nothing throws here; the loop
            // then never runs and an empty dictionary is returned.
            if (commandLineArgs == null || !commandLineArgs.Any())
                throw new InvalidDataException($"Issue while parsing command line arguments {nameof(CommandLineParser)}");

            var currentChunkType = ChunkType.None;//it means we haven't started parsing yet.
            // Reversing before pushing puts the first argument on top, so each Pop yields the
            // arguments in their original order.
            var commands = new Stack<string>(commandLineArgs.Reverse());
            // Element zero of the argument list is the program name and is not part of any chunk.
            commands.Pop();//remove the exe name.

            var dict = new Dictionary<ChunkType, List<string>>();

            while (commands.Count > 0)
            {
                var command = commands.Pop();
                if (currentChunkType == ChunkType.None)
                {
                    // Only the first real argument picks the starting state. One not starting with
                    // a letter, e.g. "-v", becomes the EngTool option, while one starting with a
                    // letter is the context. An empty argument here throws
                    // IndexOutOfRangeException.
                    currentChunkType = !char.IsLetter(command[0]) ? ChunkType.EngToolOptions : ChunkType.Context;
                }

                // Example: program, "-v", "Svc", "Run", "a", "b" gives EngToolOptions ["-v"],
                // Context ["Svc"], Command ["Run"] and CommandOptions ["a", "b"].
                switch (currentChunkType)
                {
                    // Only one EngTool option is taken, and the argument after it is always
                    // treated as the context.
                    case ChunkType.EngToolOptions:
                        AddOrUpdateDictionaryEntry(dict, currentChunkType, command);
                        currentChunkType = ChunkType.Context;
                        break;
                    case ChunkType.Context:
                        // An unknown context throws here and stops parsing; the returned bool is
                        // not used.
                        CommandContextDiscoverer.ValidateContext(command);
                        AddOrUpdateDictionaryEntry(dict, currentChunkType, command);
                        currentChunkType = ChunkType.Command;
                        break;
                    // The command name is stored unchecked; CommandFactory later decides whether
                    // such a command exists.
                    case ChunkType.Command:
                        AddOrUpdateDictionaryEntry(dict, currentChunkType, command);
                        currentChunkType = ChunkType.CommandOptions;//next phase
                        break;
                    // This state never changes, so every remaining argument lands in
                    // CommandOptions in order.
                    case ChunkType.CommandOptions:
                        AddOrUpdateDictionaryEntry(dict, currentChunkType, command);
                        break;
                    default:
                        // Reached only if ChunkType gains a value not handled here, since None is
                        // always replaced before the switch.
                        throw new NotSupportedException($"INTERNAL INTEGRITY FAILURE! {currentChunkType} chunk type is not supported yet.");
                }
            }

            // Each List<string> is added by reference as an IReadOnlyList, keeping the keys in the
            // order the chunks were first seen.
            var result = new Dictionary<ChunkType, IReadOnlyList<string>>();
            foreach (var keyValuePair in dict)
            {
                result.Add(keyValuePair.Key, keyValuePair.Value);
            }

            return result;
        }

        /// <summary>
        /// Lists are created on first use of a chunk type and appended to in pop order, so each
        /// keeps command-line order.
        /// </summary>
        private void AddOrUpdateDictionaryEntry(Dictionary<ChunkType, List<string>> commandLineDictionary,
            ChunkType key, string value)
        {
            // adding or updating dict while processing command line arguments
            if (!commandLineDictionary.ContainsKey(key))
                commandLineDictionary.Add(key, new List<string>());
            commandLineDictionary[key].Add(value);
        }
    }
}
