/*
 * Adds setup to navigation, so that before the inherited navigate runs, the session is given
 * request headers, a child-request flag, and an HTTP method with optional body data. Initialize
 * deserializes the JSON parameters into these properties and into Url. Execute relies on those
 * values and so has to follow Initialize. It pushes each setting onto the session as options or
 * header calls and then hands off to the base Execute. SetHeaders compiles each header's optional
 * child pattern and sends the header to SetHeaderAll or SetHeader according to its category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Commands;
using MivoRia.Agent.Monitor.Sdk.Interfaces.WebDriver.Entities;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Common.Shared.SafeRegex;

namespace MivoRia.Agent.Monitor.Hosting.Internal.WebDriver.Commands
{
    [CommandMapping("POST", "cp/extendednavigateto")]
    internal class ExtendedNavigateToCommand : NavigateToCommand, IExtendedNavigateToCommand
    {
        protected IReadOnlyList<IHeaderInfo> Headers { get; private set; }
        protected bool IsChild { get; private set; }
        protected string Method { get; private set; }
        protected string SendData { get; private set; }

        public ExtendedNavigateToCommand(IWebDriverEntitySerializer entitySerializer) 
            : base(entitySerializer)
        {
        }

        public override IWebDriverCommandResponse Execute(IWebDriverSession webDriverSession)
        {
            // Headers is null when the JSON leaves them out; comparing ?.Any() to true skips both
            // a null list and an empty one.
            if (Headers?.Any() == true)
                SetHeaders(webDriverSession);

            // Only true writes the option; false leaves whatever the session already holds
            // unchanged.
            if (IsChild)
                webDriverSession.SetOption("common.test.flag.get-child", "true");

            if ((Method != null))
            {
                webDriverSession.SetOption("common.test.web.http-request-method", Method);

                // SendData is applied only inside the Method branch, so body data sent without a
                // method is ignored.
                if (SendData != null)
                    webDriverSession.SetOption("common.test.send-data-bytes", SendData);
            }

            // The options and headers are set first so they are already on the session when the
            // inherited Execute runs.
            return base.Execute(webDriverSession);
        }

        public override void Initialize(string jsonCommandParameters)
        {
            var cmdParams = EntitySerializer.Deserialize<IExtendedNavigateToCommandParameters, ExtendedNavigateToCommandParameters>(jsonCommandParameters);
            
            Headers = cmdParams.Headers;
            IsChild = cmdParams.IsChild;
            // Url is the inherited property from the base command, filled here so that
            // base.Execute can use it.
            Url = cmdParams.Url;
            Method = cmdParams.Method;
            SendData = cmdParams.SendData;
        }

        /// <summary>
        /// Header names and values are passed through unchanged; the only check here is whether
        /// each child pattern compiles.
        /// </summary>
        protected virtual void SetHeaders(IWebDriverSession webDriverSession)
        {
            foreach (var headerInfo in Headers)
            {
                Regex childRegex = null;

                // A null ChildRegex leaves childRegex null, and the header is then set without a
                // child pattern.
                if (headerInfo.ChildRegex != null)
                {
                    try
                    {
                        childRegex = new Regex(headerInfo.ChildRegex);
                    }
                    catch (ArgumentException ex)
                    {
                        // For a category of All the message starts "setHeaderAll: bad-child-regexp
                        // - " and otherwise "setHeader: bad-child-regexp - ", followed by the
                        // exception text. Only an ArgumentException is converted this way.
                        var message = $"setHeader{(headerInfo.Category == HeaderCategory.All ? "All" : string.Empty)}: bad-child-regexp - {ex.Message}";
                        throw new InvalidArgumentException(webDriverSession.ToString(), new[] { message });
                    }
                }

                // Any category other than All goes to SetHeader.
                if (headerInfo.Category == HeaderCategory.All)
                    webDriverSession.SetHeaderAll(headerInfo.Name, headerInfo.Value, childRegex);
                else
                    webDriverSession.SetHeader(headerInfo.Name, headerInfo.Value, childRegex);
            }
        }
    }
}
