using MivoRia.Agent.Business.GlobalPolicies.ValueTypes;
using MivoRia.Agent.Services.CommEng.Library.Interfaces.ValueTypes;
using System;

namespace MivoRia.Agent.Services.CommEng.Library.Interfaces;

/// <summary>
/// Provides the system-wide, read-only notion of the activation token which must be included in all CommEng -> Mivoria FwSrv API requests
/// and other dependents in order to be considered authorized clients (after completing node activation).
/// </summary>
public interface IActivationTokenHolder
{
    ///<summary>
    /// The activation token value made available (and updated) internally by the CommEng.
    ///</summary>
    /// <remarks>The value will be empty for any and every new agent, until the node has been fully activated, after which a legit token must arrive in the response payloads
    /// from the core and will be assigned to this source of truth.</remarks>
    ActivationToken ActivationToken { get; }
}

/// <summary>
/// Does not derive from IActivationTokenHolder. Writers use this interface, while readers go
/// through the read-only one.
/// </summary>
public interface IActivationTokenHolderMutable
{
    /// <summary>
    /// The activation token value made available (and updated) internally by the CommEng.
    /// </summary>
    /// <remarks>The value will be empty for any and every new agent, until the node has been fully activated, after which a legit token must arrive in the response payloads
    /// from the core and will be assigned to this source of truth.</remarks>
    ActivationToken ActivationToken { get; set; }


    void DiscardActivationToken();
}


/// <seealso cref="IActivationTokenHolder"/>
[Obsolete("Will be removed by AZU199458. Instead, use INodePolicy3.")]
public interface IActivationTokenHolder2 : IActivationTokenHolder
{
    string MachineName { get; }

    ///<summary>
    /// The identity of the machine hosting the Agent. 
    ///</summary>
    /// <remarks>
    /// This presents the concept of the machine ID to the rest of the system or platform, along with INodePolicy3.
    /// The underlying registry key for this property is the same as that of <see cref="IMachineIdentity"/> and anything else
    /// that cares about it (i.e. such as the CoreApi.Lib) and will have the exact same value at any given time.
    /// But this entire API exists solely to make the value available both within and outside the CommEng.
    /// </remarks>
    MachineId MachineId { get; }
}

/// <summary>
/// Derives from IActivationTokenHolderMutable, not from IActivationTokenHolder2.
/// </summary>
[Obsolete("Will be removed by AZU199458. Mutability form is TBD by that US.")]
public interface IActivationTokenHolder2Mutable : IActivationTokenHolderMutable
{
    string MachineName { get; set; }

    MachineId MachineId { get; set; }
}


/// <summary>
/// Represents the policy for implementing the <see cref="IActivationTokenHolder"/>, defining things such as the attach key name for the HTTP header or which registry key/value
/// names to use to read/write the token locally to the box.
/// </summary>
/// <seealso cref="IActivationTokenHolder"/>
public interface IActivationTokenHolderPolicy
{
    /// <summary>
    /// The HTTP header name under which the token is attached to outbound core requests.
    /// </summary>
    string HttpHeaderKeyName { get; }


    /// <summary>
    /// These three names locate where the token is stored in the local registry.
    /// </summary>
    string RegistryKeyValueName { get; }


    string RegistryDataValueName { get; }


    string RegistrySubKey { get; }
}
