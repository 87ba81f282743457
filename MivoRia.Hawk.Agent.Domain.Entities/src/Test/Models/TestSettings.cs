/*
 * Holds the inputs a test runs with: credentials, content, limits, ping options, headers, request
 * body bytes, URLs and flags. Each mutable-interface member forwards to the public property of the
 * same name. The three collections sit in protected backing lists. The public setters fill them
 * with copies, and both views' getters return them directly. Only the request headers accept null,
 * which clears the list; a null byte body or URL list throws instead.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

#endregion

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class TestSettings : ITestSettingsMutable
    {
        /// <summary>
        /// Null until RequestHeaders is set, and again after it is set to null, so callers of
        /// either getter must handle null.
        /// </summary>
        protected List<IRequestHeader> RequestHeadersMutable { get; private set; }

        protected List<byte> RequestSendDataMutable { get; private set; }

        protected List<Uri> UrlsMutable { get; private set; }

        #region ITestSettingsMutable Members

        string ITestSettingsMutable.AuthenticationPassword
        {
            get => AuthenticationPassword;
            set => AuthenticationPassword = value;
        }

        string ITestSettingsMutable.AuthenticationUserName
        {
            get => AuthenticationUserName;
            set => AuthenticationUserName = value;
        }

        IFileReference ITestSettingsMutable.FileReference
        {
            get => FileReference;
            set => FileReference = value;
        }

        string ITestSettingsMutable.HtmlContent
        {
            get => HtmlContent;
            set => HtmlContent = value;
        }

        bool ITestSettingsMutable.IsMivoria
        {
            get => IsMivoria;
            set => IsMivoria = value;
        }

        Bytes ITestSettingsMutable.MaxDownloadBytes
        {
            get => MaxDownloadBytes;
            set => MaxDownloadBytes = value;
        }

        Seconds? ITestSettingsMutable.MaxStepRuntime
        {
            get => MaxStepRuntime;
            set => MaxStepRuntime = value;
        }

        short ITestSettingsMutable.PingAttempts
        {
            get => PingAttempts;
            set => PingAttempts = value;
        }

        Bytes? ITestSettingsMutable.PingBufferSize
        {
            get => PingBufferSize;
            set => PingBufferSize = value;
        }

        string ITestSettingsMutable.PingOverride
        {
            get => PingOverride;
            set => PingOverride = value;
        }

        IList<IRequestHeader> ITestSettingsMutable.RequestHeaders
        {
            get => RequestHeadersMutable;
            // The cast requires an argument that also implements IReadOnlyList, such as List<T> or
            // an array; a null argument casts to null and clears the headers.
            set => RequestHeaders = (IReadOnlyList<IRequestHeader>)value;
        }

        IList<byte> ITestSettingsMutable.RequestSendData
        {
            get => RequestSendDataMutable;
            // Same cast as for the headers, but a null here reaches ToList in the public setter
            // and throws.
            set => RequestSendData = (IReadOnlyList<byte>)value;
        }

        AvailableTestFlag ITestSettingsMutable.TestBitFlags
        {
            get => TestBitFlags;
            set => TestBitFlags = value;
        }

        TestId ITestSettingsMutable.TestId
        {
            get => TestId;
            set => TestId = value;
        }

        string ITestSettingsMutable.TransactionScript
        {
            get => TransactionScript;
            set => TransactionScript = value;
        }

        IList<Uri> ITestSettingsMutable.Urls
        {
            get => UrlsMutable;
            set => Urls = (IReadOnlyList<Uri>)value;
        }

        public string AuthenticationPassword { get; set; }

        public string AuthenticationUserName { get; set; }

        public IFileReference FileReference { get; set; }

        public string HtmlContent { get; set; }

        public bool IsMivoria { get; set; }

        public Bytes MaxDownloadBytes { get; set; }

        /// <summary>
        /// Nullable, so it reads null until a value is assigned; PingBufferSize behaves the same
        /// way.
        /// </summary>
        public Seconds? MaxStepRuntime { get; set; }

        public short PingAttempts { get; set; }

        public Bytes? PingBufferSize { get; set; }

        public string PingOverride { get; set; }

        public IReadOnlyList<IRequestHeader> RequestHeaders
        {
            get => RequestHeadersMutable;
            // The null-conditional call lets null through as null instead of throwing, unlike the
            // other two list setters.
            set => RequestHeadersMutable = value?.ToList();
        }

        public IReadOnlyList<byte> RequestSendData
        {
            get => RequestSendDataMutable;
            // Copies the bytes, e.g. a 1,024-byte array becomes a new 1,024-element List<byte>,
            // independent of the caller's array.
            set => RequestSendDataMutable = value.ToList();
        }

        public AvailableTestFlag TestBitFlags { get; set; }

        public TestId TestId { get; set; }

        public string TransactionScript { get; set; }

        public IReadOnlyList<Uri> Urls
        {
            get => UrlsMutable;
            // Copies only the references, so the Uri objects are shared with the caller and not
            // cloned.
            set => UrlsMutable = value.ToList();
        }

        #endregion
    }
}
