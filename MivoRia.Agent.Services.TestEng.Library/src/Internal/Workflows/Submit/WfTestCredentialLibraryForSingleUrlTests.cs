using System.Text;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Services.Messages.Interfaces;
using MivoRia.Agent.Services.MicroserviceProcess;
using MivoRia.Agent.Services.TestEng.Library.Internal.Policies;
using MivoRia.Agent.Services.Workflow.Library.TestEnvelopeManagement;
using MivoRia.Agent.Services.Workflow.Library.Workflows;
using MivoRia.Common.Core.Utility;
using JetBrains.Annotations;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Workflows.Submit;

/// <summary>
/// Workflow step that expands "Mivoria." credential macros in the addresses, request headers and
/// request body of single-address tests, then always passes the envelope on to the next step.
/// </summary>
internal class WfTestCredentialLibraryForSingleUrlTests : AbstractWorkflowStep<ITestEnvelope>
{
    private const string MacroKeywordPrefix = "Mivoria.";
    private const char MacroKeywordSuffix = ')';
    private const char MacroParameterPrefix = '(';
    private const char MacroParameterSuffix = ')';
    private const char MacroParameterEscaperDouble = '"';
    private const char MacroParameterEscaperSingle = '\'';
    private const char MacroParameterSeparator = ',';
    /// <summary>
    /// Parameter lists longer than this are not split, so such a macro gets no parameter and falls
    /// back to the unparameterised lookup.
    /// </summary>
    private const int MaxMacroParameterStringLength = UInt16.MaxValue;

    protected ITestSettings TestSettings { get; set; }
    protected virtual IWfTestCredentialLibraryForSingleUrlTestPolicy Policy { get; }

    /// <summary>
    /// Keywords are matched case-sensitively against the text after the prefix, so
    /// "Mivoria.Token()" is not expanded.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, Func<ITestSettings, string, string, string>> ProcessMacroKeyword = new Dictionary<string, Func<ITestSettings, string, string, string>>
    {
        // macro keyword, method
        { "token", HandleTokenMacro },
        { "username", HandleUsernameMacro },
        { "password", HandlePasswordMacro }
    };
    


    public WfTestCredentialLibraryForSingleUrlTests([NotNull] IWorkflowStep<ITestEnvelope> nextStep, [NotNull] IWfTestCredentialLibraryForSingleUrlTestPolicy policy,
        ICancellationToken cancellationToken) : base(nextStep, cancellationToken)
    {
        Policy = policy;
    }

    public override void Process(ITestEnvelope value)
    {
        CancellationToken.Token.ThrowIfCancellationRequested();

        if (TestEnvelopeUtility.IsSingleUrlTest(value))
        {
            TestSettings = value.Test.Test;

            // Tests carrying no user name, password, token or credential are passed on untouched,
            // so macros in them stay literal.
            if ((!string.IsNullOrEmpty(TestSettings.AuthenticationUserName) || !string.IsNullOrEmpty(TestSettings.AuthenticationPassword)) ||
                (TestSettings.AuthenticationTokens?.Any() == true || TestSettings.AuthenticationCredentials?.Any() == true))
            {
                // The cast assumes the concrete settings object is mutable; any other
                // implementation throws InvalidCastException here.
                var testSettings = (ITestSettingsMutable)TestSettings;

                // Handle URL macros.
                var urls = testSettings.Urls;
                if (urls?.Any() == true)
                {
                    for (int j = 0; j < testSettings.Urls.Count; j++)
                    {
                        // A composed address is rebuilt through UriBuilder, which throws
                        // UriFormatException if the expanded text is not a valid URI.
                        if (ComposeMacroData(testSettings.Urls[j].ToString(), out var composedUrl)
                            && !string.IsNullOrEmpty(composedUrl))
                        {
                            var urlBuilder = new UriBuilder(composedUrl);
                            testSettings.Urls[j] = urlBuilder.Uri;
                        }
                    }
                }

                // Handle request headers macros.
                var requestHeaders = testSettings.RequestHeaders;
                if (requestHeaders?.Any() == true)
                {
                    foreach(var requestHeader in testSettings.RequestHeaders)
                    {
                        var testHeaderSettings = (IRequestHeaderMutable)requestHeader;

                        if (ComposeMacroData(testHeaderSettings.HeaderName, out string composedHeaderName))
                            testHeaderSettings.HeaderName = composedHeaderName;

                        if (ComposeMacroData(testHeaderSettings.RequestValue, out string composedRequestValue))
                            testHeaderSettings.RequestValue = composedRequestValue;
                    }
                }

                // Handle request data macros.
                var requestData = testSettings.RequestSendData;
                if (requestData?.Any() == true)
                {
                    // The body is decoded and re-encoded with the same policy encoding, so bytes
                    // that do not round-trip through it may change even where no macro sits.
                    Encoding encoding = Encoding.GetEncoding(Policy.SendDataEncoding);
                    string requestDataString = encoding.GetString(requestData.ToArray());
                    // The body is only replaced when at least one macro expanded, leaving the
                    // original bytes intact otherwise.
                    if (ComposeMacroData(requestDataString, out string composedString))
                        testSettings.RequestSendData = encoding.GetBytes(composedString).ToList();
                }
            }
        }

        NextStep.Process(value);
    }

    /// <summary>
    /// Searches through a string for sequences of characters indicating a macro that is to be expanded
    /// into additional character sequences.  Identifies those macro sequences, expands them, and builds
    /// a new string from the original one.  The contents of the data string are not changed; a new string
    /// produced from the old string's characters and any macro expansion is constructed and returned.
    /// </summary>
    /// 
    /// <param name="data">The string containing macro text to be identified.  The contents of the
    /// string are unchanged by this method.</param>
    /// <param name="composedData">Assigned a new string of characters based on the old one and
    /// containing expanded macros.  If the string is empty this is null; if it contains no macro
    /// prefix this is the original string.</param>
    /// 
    /// <returns>Returns true if the input string contained one or more macros and these macros
    /// were successfully expanded in the composed string.  Returns false if no macros were found
    /// in the input string.</returns>
    private bool ComposeMacroData(string data, out string composedData)
    {
        composedData = null;
        bool foundMacro = false;

        if (string.IsNullOrEmpty(data))
            return foundMacro;

        // Recognize the macros to replace in the string.
        // Macros appear as sequences of characters in a string which indicate a special-case
        // option to the data.  A sequence is detected, and the sequence is expanded into a
        // new character sequence written to the original string.

        // Is a macro marker prefix present in the string?
        int macroKeywordPrefix = data.IndexOf(MacroKeywordPrefix, 0, StringComparison.Ordinal);
        if (-1 == macroKeywordPrefix)
        {
            composedData = data;
            return foundMacro;
        }

        // Macros indicate a place where data is replaced with new data.  The end of a macro is identified by
        // a marker suffix.

        // Setup initial state of parsing.  Allocate an output StringBuilder in the worst case expected to avoid
        // reallocation when writing to the output StringBuilder.
        int dataLength = data.Length;
        StringBuilder composedDataBuilder = new StringBuilder(dataLength);
        string macro, macroKeyword;
        string[] macroParameters;

        // i counts loop passes and j is the read position in data; the loop ends when j reaches
        // the end or no further prefix is found.
        for (int i = 0, j = 0; j < dataLength; i++)
        {
            // For the first macro found, use the output of the IndexOf function call.
            // For all other macros, find the next occurence of the macro starting just after the previously found macro.
            if (i > 0)
                macroKeywordPrefix = data.IndexOf(MacroKeywordPrefix, j, StringComparison.Ordinal);

            // IndexOf returns -1 when no prefix remains, which falls to the else branch and copies
            // the tail.
            if (j <= macroKeywordPrefix)
            {
                // Append characters from the string to the builder and process any found macros.
                if (j < macroKeywordPrefix)
                {
                    int appendCount = macroKeywordPrefix - j;
                    composedDataBuilder.Append(data, j, appendCount);

                    // Check that this macro marker is not escaped with a preceding backslash.
                    if (composedDataBuilder[composedDataBuilder.Length - 1].Equals('\\'))
                    {
                        j = macroKeywordPrefix + MacroKeywordPrefix.Length;
                        composedDataBuilder.Append(MacroKeywordPrefix);
                        continue;
                    }
                }

                j = macroKeywordPrefix + MacroKeywordPrefix.Length;

                int macroArgsStart = j;

                // The keyword must end with ')' before the next '.'; otherwise the prefix is
                // copied literally and scanning resumes after it.
                if (!StringUtility.FindEndOfString(data, '.', MacroKeywordSuffix, ref macroArgsStart,
                                                   out macroKeywordPrefix) ||
                    0 >= macroKeywordPrefix)
                {
                    composedDataBuilder.Append(MacroKeywordPrefix);
                    continue;
                }
                //
                // Else a macro identified.
                // Extract and look up the keyword, and extract the parameter if one is present.
                //
                int macroKeywordEnd = macroKeywordPrefix;
                // For "Mivoria.username(admin)" this yields "username(admin)", with the closing
                // ')' included.
                macro = data.Substring(j, macroKeywordEnd + 1 - j).Trim();
                macroParameters = null;
                var macroParameterBeginPos = macro.IndexOf(MacroParameterPrefix);

                // Extract the macro parameter from the macro.  If the macro contains parameters, park
                // the macro parameter in a temporary string and strip the macro parameter from
                // the macro.
                if (0 < macroParameterBeginPos)
                {
                    macroArgsStart = macroParameterBeginPos + 1;
                    int macroParameterEndPos = -1;
                    if (StringUtility.FindEndOfString(macro, MacroParameterPrefix, MacroParameterSuffix, ref macroArgsStart,
                                                      out macroParameterEndPos)
                        &&
                        0 < macroParameterEndPos)
                    {
                        macroKeyword = macro
                            .Substring(macroParameterBeginPos + 1, macroParameterEndPos - (macroParameterBeginPos + 1))
                            .Trim();
                        macro = macro.Substring(0, macroParameterBeginPos).Trim();

                        // macroKeyword here holds the parameter text, not the keyword.
                        if (macroKeyword.Length <= MaxMacroParameterStringLength)
                            macroParameters = StringUtility.Split(macroKeyword, MacroParameterSeparator,
                                            MacroParameterEscaperDouble, MacroParameterEscaperSingle, true);
                    }
                }

                // Process the macro that was identified.
                bool macroHandled = HandleMacro(macro, macroParameters, out var macroResult);
                if (macroHandled)
                {
                    // Expand macro.
                    if (!string.IsNullOrEmpty(macroResult))
                        composedDataBuilder.Append(macroResult);
                    // Only a handled macro advances past its closing ')'; otherwise j stays just
                    // after the prefix and the macro text is copied as plain data on the next
                    // pass.
                    j = macroKeywordEnd + 1;
                }
                else
                {
                    // Unknown macro; copy the macro keyword prefix.
                    composedDataBuilder.Append(MacroKeywordPrefix);
                }

                // Return true if at least one macro in the string was expanded.
                // Leave the variable set if it is already set to ready.
                if (!foundMacro)
                    foundMacro = macroHandled;
            }
            else
            {
                // Add the rest of the string to the data and exit the macro search.
                composedDataBuilder.Append(data, j, data.Length - j);
                break;
            }
        }

        composedData = composedDataBuilder.ToString();
        return foundMacro;
    }
    
    private bool HandleMacro(string keyword, string[] parameters, out string result)
    {
        result = null;
        // Only the first parameter is used, lower-cased, so credential and token keys must be
        // stored in lower case to match.
        string param = parameters?[0].ToLower();
        if (ProcessMacroKeyword.ContainsKey(keyword))
            result = ProcessMacroKeyword[keyword].Invoke(TestSettings, param, result);
        // A macro that resolves to an empty value counts as unhandled and is left in the text.
        return !string.IsNullOrEmpty(result);
    }

    private static string HandleTokenMacro(ITestSettings testSettings, string macroParameter, string result)
    {
        // With no parameter, a token is used only when exactly one is defined; with several, the
        // lookup below searches for a null key and finds none.
        if (string.IsNullOrEmpty(macroParameter) && testSettings.AuthenticationTokens?.Count == 1)
        {
            result = $"{testSettings.AuthenticationTokens.Single().Value}";
        }
        else
        {
            // FirstOrDefault on an empty or unmatched set yields a default pair, detected by the
            // comparison below.
            var token = testSettings.AuthenticationTokens?.FirstOrDefault(x => x.Key == macroParameter) ?? default;
            if (!EqualityComparer<KeyValuePair<string, TestToken>>.Default.Equals(token, default))
                result = $"{token.Value}";
        }
        return result;
    }

    private static string HandleUsernameMacro(ITestSettings testSettings, string macroParameter, string result)
    {
        if (string.IsNullOrEmpty(macroParameter))
        {
            if (!string.IsNullOrEmpty(testSettings.AuthenticationUserName))
                result = $"{testSettings.AuthenticationUserName}" ?? "";
            else
                result = testSettings.AuthenticationCredentials?.Count == 1 ? $"{testSettings.AuthenticationCredentials.Single().Value.Item1}" : null;
        }
        else
        {
            var credential = testSettings.AuthenticationCredentials?.FirstOrDefault(x => x.Key == macroParameter) ?? default;
            if (!EqualityComparer<KeyValuePair<string, (TestUserName, TestPassword)>>.Default.Equals(credential, default))
                result = $"{credential.Value.Item1}";
        }
        return result;
    }

    private static string HandlePasswordMacro(ITestSettings testSettings, string macroParameter, string result)
    {
        if (string.IsNullOrEmpty(macroParameter))
        {
            if (!string.IsNullOrEmpty(testSettings.AuthenticationPassword))
                result = $"{testSettings.AuthenticationPassword}" ?? "";
            else
                result = testSettings.AuthenticationCredentials?.Count == 1 ? $"{testSettings.AuthenticationCredentials.Single().Value.Item2}" : null;
        }
        else
        {
            var credential = testSettings.AuthenticationCredentials?.FirstOrDefault(x => x.Key == macroParameter) ?? default;
            if (!EqualityComparer<KeyValuePair<string, (TestUserName, TestPassword)>>.Default.Equals(credential, default))
                result = $"{credential.Value.Item2}";
        }
        return result;
    }
}
