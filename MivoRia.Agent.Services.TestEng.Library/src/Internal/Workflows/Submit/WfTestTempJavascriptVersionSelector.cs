/*
 * Detects transaction scripts marked as JavaScript v2 and prepares them for the rest of the submit
 * workflow. Process reads the test's script and asks CheckIfJavascriptV2 whether any line consists
 * solely of the marker. On a match it sets the script type to JavaScriptV2 and replaces the script
 * with the lines after the marker. A script without the marker is written back unchanged, and the
 * envelope then goes to the next step.
 */
using System.Text;
using System.Linq;
using System.Text.RegularExpressions;
//
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.Messages.Interfaces;
//
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
//
using MivoRia.Agent.Services.Workflow.Library.Workflows;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Submit
{
    internal class WfTestTempJavascriptVersionSelector : AbstractWorkflowStep<ITestEnvelope>
    {
        /// <summary>
        /// Carriage Return + Line Feed
        /// </summary>
        protected const string CrLf = "\r\n";

        /// <summary>
        /// The marker must fill a whole line, optionally followed by a carriage return; trailing
        /// spaces or other text on that line prevent a match.
        /// </summary>
        protected const string JavascriptLangToken = "// #javascript-v2";

        protected const string TxScriptCommentPrefix = "// ";

        public WfTestTempJavascriptVersionSelector(IWorkflowStep<ITestEnvelope> nextStep, ICancellationToken cancellationToken)
            : base(nextStep, cancellationToken)
        {
        }

        public override void Process(ITestEnvelope value)
        {
            CancellationToken.Token.ThrowIfCancellationRequested();

            // when save logic change for SW-26612
            string sourceTxScript = value.Test.Test.TransactionScript;

            if (sourceTxScript != null)
            {
                (bool check, string javascript) = CheckIfJavascriptV2(sourceTxScript);

                if (check == true)
                {
                    ITestManagementMutable testManagement = (ITestManagementMutable)value.Test.TestManagement;
                    testManagement.ApiTransactionScriptType = AvailableApiTransactionScriptType.JavaScriptV2;
                }
                // Without the marker, the helper returns the original script, so this writes back
                // the same text. Null arises only when the marker is found but no line follows it
                // in the split.
                if (javascript != null)
                {
                    ITestSettingsMutable settings = (ITestSettingsMutable)value.Test.Test;
                    settings.TransactionScript = javascript;
                }
            }

            NextStep.Process(value);
        }

        protected (bool check, string javascript) CheckIfJavascriptV2(string txScript)
        {
            // SW-30542: if a line has the comment tag then extract the javascript after it

            if (false == Regex.IsMatch(txScript, "^" + JavascriptLangToken + "\r?$", RegexOptions.Multiline))
                return (false, txScript);

            // Splitting needs CRLF line ends, while the regex above also accepts a bare LF. For
            // LF-only text the marker never becomes a separate element, so nothing follows it and
            // the result is (true, null): the script stays unchanged, but the type is still set to
            // V2.
            string[] lines = txScript.Split(new[] { CrLf }, System.StringSplitOptions.None);
            // Everything up to and including the first exact marker line is dropped. Later marker
            // lines are kept as ordinary content.
            var skipWhileLines = lines.SkipWhile(line_ => string.CompareOrdinal(line_, JavascriptLangToken) != 0).Skip(1);

            // javascript line has been detected can now just process the lines
            if (!skipWhileLines.Any())
                return (true, null);

            var scriptToRc = new StringBuilder();
            foreach (string line in skipWhileLines)
            {
                // Lines are kept verbatim, blanks included. For example, "a\r\n//
                // #javascript-v2\r\nvar x;" yields "var x;" followed by the newline that
                // AppendLine adds.
                scriptToRc.AppendLine(line);
            }
            return (true, scriptToRc.ToString());
        }
    }
}
