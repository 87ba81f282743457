/*
 * Exposes the monitor schemes that are disabled. Being an ISet, it holds each scheme string once.
 */
using MivoRia.Agent.Foundation.Policy.Attributes;
using System.Collections.Generic;

namespace MivoRia.Agent.Services.TestEng.Library.Internal.Policies {

    internal interface IDisabledCtmsPolicy {

        [PolicyDescription("This policy setting is to maintain the disabled monitor schemes.")]
        ISet<string> DisabledCtmSchemes { get; }
    }
}
