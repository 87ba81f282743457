/*
 * Holds the settings for launching the transaction interpreter under Node.js: the node command and
 * its arguments, the node and interpreter directories for Windows and Linux, and the interpreter
 * script name. Every property starts from the matching value in Default and has only a private
 * setter. The directory values exclude the filename, so the script is found by combining an
 * interpreter path with InterpreterFilename, for example the Linux default directory with
 * "TxInterp.js".
 */
using MivoRia.Agent.Foundation.Policy;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.TxEng.Library.Internal
{
    internal class TxTestContextPolicy : Foundation.Policy.Policy, ITxTestContextPolicy
    {
        private static class Default
        {
            public const string NodeJsCommand = "node";
            public const string NodeJsPathWindows = @"C:\Program Files\nodejs";
            public const string NodeJsPathLinux = @"/usr/bin";
            /// <summary>
            /// By default no extra Node.js command line parameters are configured.
            /// </summary>
            public static readonly string NodeJsCommandLineParameters = string.Empty;

            public const string InterpreterFilename = "TxInterp.js";
            public const string InterpreterPathWindows = @"C:\Program Files\MivoRia\Agent\Services\Tools\TxInterp";
            public const string InterpreterPathLinux = @"/opt/MivoRia/Agent/Services/Tools/TxInterp";
        }

        public TxTestContextPolicy(ISystemPolicy systemPolicy, IPolicyDictionary policyDictionary) :
            base(systemPolicy, policyDictionary, null)
        {
        }

        [PolicyDescription("The command to run NodeJs.")]
        public string NodeJsCommand { get; private set; } = Default.NodeJsCommand;

        /// <summary>
        /// Unlike most of the properties, the two Node.js paths carry no PolicyDescription
        /// attribute.
        /// </summary>
        public string NodeJsPathWindows { get; private set; } = Default.NodeJsPathWindows;

        public string NodeJsPathLinux { get; private set; } = Default.NodeJsPathLinux;

        [PolicyDescription("The command line parameters to run NodeJs.")]
        public string NodeJsCommandLineParameters { get; private set; } = Default.NodeJsCommandLineParameters;

        [PolicyDescription("The Javascript file name of the TxInterpreter.")]
        public string InterpreterFilename { get; private set; } = Default.InterpreterFilename;

        [PolicyDescription("The path on Windows where the TxInterpreter is located, not including filename.")]
        public string InterpreterPathWindows { get; private set; } = Default.InterpreterPathWindows;

        [PolicyDescription("The path on Linux where the TxInterpeter is located, not including filename.")]
        public string InterpreterPathLinux { get; private set; } = Default.InterpreterPathLinux;
    }
}
