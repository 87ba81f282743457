using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Submit
{
    /// <summary>
    /// Extract javascript from tx script
    /// </summary>
    internal class WfTestTempJavascriptTxTestExtract : AbstractWorkflowStep<ITestEnvelope>
    {
        /// <summary>
        /// Carriage Return + Line Feed
        /// </summary>
        protected const string CrLf = "\r\n";

        /// <summary>
        /// Must match a whole line exactly; a line carrying extra text after the marker is not
        /// recognized.
        /// </summary>
        protected const string JavascriptLangToken = "// #javascript";

        protected const string TxScriptCommentPrefix = "// ";

        public WfTestTempJavascriptTxTestExtract(IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken)
            : base(nextStep, cancellationToken)
        {
        }

        public override void Process(ITestEnvelope value)
        {
            CancellationToken.Token.ThrowIfCancellationRequested();

            // when save logic change for SW-26612
            var sourceTxScript = value.Test.Test.TransactionScript;

            if (sourceTxScript != null)
            {
                // Null means the marker was absent or nothing followed it, and the stored script
                // is then left unchanged.
                var csharpScript = ExtractJavascriptTxScript(sourceTxScript);

                if (csharpScript != null)
                {
                    // Assumes the test settings object also implements the mutable interface;
                    // otherwise the cast throws InvalidCastException.
                    ITestSettingsMutable settings = (ITestSettingsMutable)value.Test.Test;
                    settings.TransactionScript = csharpScript;
                }
            }

            NextStep.Process(value);
        }

        /// <summary>
        /// Test TX script
        ///
        /// A line has to be '// #javascript'
        /// only the lines after it that start with '// ' are kept
        /// </summary>
        /// <returns>Return javascript if tx script is javascript</returns>
        protected string ExtractJavascriptTxScript(string txScript)
        {
            // SW-30542: if a line has the comment tag then extract the javascript after it

            if (false == Regex.IsMatch(txScript, "^" + JavascriptLangToken + "\r?$", RegexOptions.Multiline))
                return null;

            // Splits only on CRLF. A script using bare LF passes the multiline check but stays one
            // line, so the ordinal compare never finds the marker and null is returned.
            string[] lines = txScript.Split(new[] { CrLf }, System.StringSplitOptions.None);
            // Keeps the lines after the first exact marker line and drops the marker itself.
            var skipWhileLines = lines.SkipWhile(line_ => string.CompareOrdinal(line_, JavascriptLangToken) != 0).Skip(1);

            // javascript line has been detected can now just process the lines
            if (!skipWhileLines.Any())
                return null;

            var scriptToRc = new StringBuilder();
            foreach (string line in skipWhileLines)
            {
                // Lines without the "// " prefix are dropped; kept lines lose the prefix, so "//
                // let a = 1;" becomes "let a = 1;".
                if (line.StartsWith(TxScriptCommentPrefix, System.StringComparison.Ordinal))
                    scriptToRc.AppendLine(line.Substring(TxScriptCommentPrefix.Length));
            }
            // Each kept line ends with Environment.NewLine, so an empty result only arises when no
            // line matched the prefix.
            return scriptToRc.ToString();
        }
    }
}
