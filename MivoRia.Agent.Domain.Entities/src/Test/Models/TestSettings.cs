/*
 * Carries a test's request and connection settings, using the same two-view layout over one set of
 * state: read-only collection properties plus explicit ITestSettingsMutable members. Collection
 * setters copy their input into a new List or Dictionary and leave null as null. The mutable
 * getters return those stored instances, so callers can edit them in place without a setter call.
 * Strings and value-typed settings are plain auto-properties that both views share.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;

namespace MivoRia.Agent.Domain.Entities.Test.Models;

internal class TestSettings : ITestSettings, ITestSettingsMutable
{
    /// <summary>
    /// Each key maps to a value tuple of a TestUserName and a TestPassword. The public setter's
    /// copy duplicates each tuple but not any objects its members may refer to.
    /// </summary>
    protected Dictionary<string, (TestUserName username, TestPassword password)> AuthenticationCredentialsMutable { get; private set; }
    protected Dictionary<string, TestToken> AuthenticationTokensMutable { get; private set; }
    protected Dictionary<int, IFileReference> FileReferencesMutable { get; private set; }
    protected List<IProxyConfig> ProxyConfigsMutable { get; private set; }
    protected List<IRequestHeader> RequestHeadersMutable { get; private set; }
    /// <summary>
    /// The request body is held as a List&lt;byte&gt;, so every assignment through RequestSendData
    /// copies it element by element. For example, a 1,048,576-byte array becomes a new list of
    /// 1,048,576 entries.
    /// </summary>
    protected List<byte> RequestSendDataMutable { get; private set; }
    protected List<Uri> UrlsMutable { get; private set; }

    /// <summary>
    /// Copies the entries into a new Dictionary that uses the default string comparer, so lookups
    /// are case-sensitive afterwards even if the source dictionary was not.
    /// </summary>
    public IReadOnlyDictionary<string, (TestUserName username, TestPassword password)> AuthenticationCredentials { get => AuthenticationCredentialsMutable; set => AuthenticationCredentialsMutable = value is null ? null : value.ToDictionary(kvp_ => kvp_.Key, kvp_ => kvp_.Value); }
    public string AuthenticationPassword { get; set; }
    public IReadOnlyDictionary<string, TestToken> AuthenticationTokens { get => AuthenticationTokensMutable; set => AuthenticationTokensMutable = value is null ? null : value.ToDictionary(kvp_ => kvp_.Key, kvp_ => kvp_.Value); }
    public string AuthenticationUserName { get; set; }
    /// <summary>
    /// Keyed by int. The copy keeps the same IFileReference objects, so a change to a referenced
    /// object is visible through both the caller's source and this property.
    /// </summary>
    public IReadOnlyDictionary<int, IFileReference> FileReferences { get => FileReferencesMutable; set => FileReferencesMutable = value is null ? null : value.ToDictionary(kvp_ => kvp_.Key, kvp_ => kvp_.Value); }
    public string HtmlContent { get; set; }
    public Bytes MaxDownloadBytes { get; set; }
    public Seconds? MaxStepRuntime { get; set; }
    public string MonitorState { get; set; }

    public short PingAttempts { get; set; }
    public Bytes? PingBufferSize { get; set; }
    public string PingOverride { get; set; }
    
    public IReadOnlyList<IProxyConfig> ProxyConfigs { get => ProxyConfigsMutable; set => ProxyConfigsMutable = value is null ? null : [.. value]; }
    public IReadOnlyList<IRequestHeader> RequestHeaders { get => RequestHeadersMutable; set => RequestHeadersMutable = value is null ? null : [.. value]; }
    /// <summary>
    /// Null stays null and is distinct from an empty list. An empty input yields a new, empty list.
    /// </summary>
    public IReadOnlyList<byte> RequestSendData { get => RequestSendDataMutable; set => RequestSendDataMutable = value is null ? null : [.. value]; }
    public AvailableTestFlag TestBitFlags { get; set; }
    public TestId TestId { get; set; }
    public string TransactionScript { get; set; }
    public IReadOnlyList<Uri> Urls { get => UrlsMutable; set => UrlsMutable = value is null ? null : [.. value]; }

    #region ITestSettingsMutable
    /// <summary>
    /// Casts to the read-only dictionary type, then copies through the public setter. A
    /// Dictionary&lt;TKey, TValue&gt; passes the cast; an IDictionary without IReadOnlyDictionary
    /// makes it throw InvalidCastException.
    /// </summary>
    IDictionary<string, (TestUserName username, TestPassword password)> ITestSettingsMutable.AuthenticationCredentials { get => AuthenticationCredentialsMutable; set => AuthenticationCredentials = (IReadOnlyDictionary<string, (TestUserName username, TestPassword password)>)value; }
    string ITestSettingsMutable.AuthenticationPassword { get => AuthenticationPassword; set => AuthenticationPassword = value; }
    IDictionary<string, TestToken> ITestSettingsMutable.AuthenticationTokens { get => AuthenticationTokensMutable; set => AuthenticationTokens = (IReadOnlyDictionary<string, TestToken>)value; }
    string ITestSettingsMutable.AuthenticationUserName { get => AuthenticationUserName; set => AuthenticationUserName = value; }
    IDictionary<int, IFileReference> ITestSettingsMutable.FileReferences { get => FileReferencesMutable; set => FileReferences = (IReadOnlyDictionary<int, IFileReference>)value; }
    string ITestSettingsMutable.HtmlContent { get => HtmlContent; set => HtmlContent = value; }
    Bytes ITestSettingsMutable.MaxDownloadBytes { get => MaxDownloadBytes; set => MaxDownloadBytes = value; }
    Seconds? ITestSettingsMutable.MaxStepRuntime { get => MaxStepRuntime; set => MaxStepRuntime = value; }
    string ITestSettingsMutable.MonitorState { get => MonitorState; set => MonitorState = value; }
    short ITestSettingsMutable.PingAttempts { get => PingAttempts; set => PingAttempts = value; }
    Bytes? ITestSettingsMutable.PingBufferSize { get => PingBufferSize; set => PingBufferSize = value; }
    string ITestSettingsMutable.PingOverride { get => PingOverride; set => PingOverride = value; }
    /// <summary>
    /// The getter hands out the stored list, so Add or Remove through this interface changes what
    /// ProxyConfigs returns without any setter being called.
    /// </summary>
    IList<IProxyConfig> ITestSettingsMutable.ProxyConfigs { get => ProxyConfigsMutable; set => ProxyConfigs = (IReadOnlyList<IProxyConfig>)value; }
    IList<IRequestHeader> ITestSettingsMutable.RequestHeaders { get => RequestHeadersMutable; set => RequestHeaders = (IReadOnlyList<IRequestHeader>)value; }
    IList<byte> ITestSettingsMutable.RequestSendData { get => RequestSendDataMutable; set => RequestSendData = (IReadOnlyList<byte>)value; }
    AvailableTestFlag ITestSettingsMutable.TestBitFlags { get => TestBitFlags; set => TestBitFlags = value; }
    TestId ITestSettingsMutable.TestId { get => TestId; set => TestId = value; }
    string ITestSettingsMutable.TransactionScript { get => TransactionScript; set => TransactionScript = value; }
    IList<Uri> ITestSettingsMutable.Urls { get => UrlsMutable; set => Urls = (IReadOnlyList<Uri>)value; }
    #endregion
}
