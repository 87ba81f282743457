/*
 * Holds the run settings of a synthetic test: credentials, limits, ping options, request headers
 * and body, target URLs, attached file, scripts and flags. ITestSettings exposes them read-only,
 * mostly mapped onto ISyntheticNodeTest. ITestSettingsMutable exposes the same members with
 * setters, using IList where the read-only form uses IReadOnlyList. Members marked
 * ManualImplementation pair a source property with a key, a format type or flags, or draw on a
 * differently named source such as the encrypted user name.
 */
using System;
using System.Collections.Generic;
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    [SourceEntityMapping(typeof(ISyntheticNodeTest))]
    public interface ITestSettings
    {
        /// <summary>
        /// ISyntheticNodeTest.AuthenticationPassword (with key ISyntheticNodeTest.AuthenticationPasswordKey)
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "AuthenticationPassword", RelatedProperty1 = "AuthenticationPasswordKey", ManualImplementation = true)]
        string AuthenticationPassword { get; }

        /// <summary>
        /// ISyntheticNodeTest.AuthenticationUserNameEncrypted
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "AuthenticationUserNameEncrypted", ManualImplementation = true)]
        string AuthenticationUserName { get; }

        /// <summary>
        /// Mapped to ISyntheticNodeTest without a PropertyName, unlike the other mapped members.
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest))]
        IFileReference FileReference { get; }

        /// <summary>
        /// HtmlContent carries no mapping attribute, and neither does TransactionScript.
        /// </summary>
        string HtmlContent { get; }

        /// <summary>
        /// ISyntheticNodeTest.IsMivoRia
        /// </summary>
        [Obsolete("DEPRECATED - Do not use. Always set to true. Will be removed in Q1 2019.")]
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "IsMivoRia")]
        bool IsMivoria { get; }

        /// <summary>
        /// ISyntheticNodeTest.MaxDownloadBytes
        /// </summary>
        [CpUnit]
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "MaxDownloadBytes")]
        Bytes MaxDownloadBytes { get; }

        /// <summary>
        /// ISyntheticNodeTest.MaxStepRuntimeSecOverride
        /// </summary>
        [CpUnit]
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "MaxStepRuntimeSecOverride")]
        Seconds? MaxStepRuntime { get; }

        /// <summary>
        /// ISyntheticNodeTest.PingAttempts
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "PingAttempts")]
        short PingAttempts { get; }

        /// <summary>
        /// ISyntheticNodeTest.PingBufferSize
        /// </summary>
        
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "PingBufferSize")]
        Bytes? PingBufferSize { get; }

        /// <summary>
        /// ISyntheticNodeTest.PingOverride
        /// </summary>
        
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "PingOverride")]
        string PingOverride { get; }

        /// <summary>
        /// ISyntheticNodeTest.ListRequestHeaders
        /// </summary>
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "ListRequestHeaders")]
        IReadOnlyList<IRequestHeader> RequestHeaders { get; }

        /// <summary>
        /// ISyntheticNodeTest.RequestPostData (with type RequestPostDataFormatType)
        /// </summary>

        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "RequestPostData", RelatedProperty1 = "RequestPostDataFormatType", ManualImplementation = true)]
        IReadOnlyList<byte> RequestSendData { get; }

        /// <summary>
        /// ISyntheticNodeTest.TestBitFlags
        /// </summary>

        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "TestBitFlags")]
        AvailableTestFlag TestBitFlags { get; }

        /// <summary>
        /// ISyntheticNodeTest.TestId
        /// ISyntheticNodeTest.InstantaneousId
        /// ISyntheticNodeTest.IsMivoRia
        /// </summary>
        [CpGroup]
        [CpValueType(null)]
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "TestId", RelatedProperty1 = "InstantaneousId", RelatedProperty2 = "IsMivoRia")]
        TestId TestId { get; }

        string TransactionScript { get; }

        /// <summary>
        /// ISyntheticNodeTest.Url (with MonitorTypeBitFlags flags)
        /// </summary>

        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "Url", RelatedProperty1 = "MonitorTypeBitFlags", ManualImplementation = true)]
        IReadOnlyList<Uri> Urls { get; }
    }

    public interface ITestSettingsMutable
    {
        /// <summary>
        /// Credentials are set as plain strings here, while the read-only form ties the password to
        /// AuthenticationPasswordKey and the user name to AuthenticationUserNameEncrypted.
        /// </summary>
        string AuthenticationPassword { get; set; }
        string AuthenticationUserName { get; set; }

        IFileReference FileReference { get; set; }

        string HtmlContent { get; set; }

        /// <summary>
        /// Unlike the read-only getter, this setter is not marked Obsolete, so assigning it raises
        /// no compiler warning.
        /// </summary>
        bool IsMivoria { get; set; }

        [CpUnit]
        Bytes MaxDownloadBytes { get; set; }

        /// <summary>
        /// Nullable, so an unset step runtime override is distinct from zero seconds.
        /// </summary>
        [CpUnit]
        Seconds? MaxStepRuntime { get; set; }

        /// <summary>
        /// A short here but an int AttemptCount in IPingTest, although both read the same
        /// PingAttempts source.
        /// </summary>
        short PingAttempts { get; set; }

        /// <summary>
        /// Nullable here, unlike IPingTest.BufferSize, and it has no CpUnit marker in either form.
        /// </summary>
        Bytes? PingBufferSize { get; set; }

        string PingOverride { get; set; }

        IList<IRequestHeader> RequestHeaders { get; set; }

        /// <summary>
        /// Raw request body bytes; the read-only form pairs RequestPostData with
        /// RequestPostDataFormatType for it.
        /// </summary>
        IList<byte> RequestSendData { get; set; }

        AvailableTestFlag TestBitFlags { get; set; }

        /// <summary>
        /// The read-only mapping combines TestId, InstantaneousId and the IsMivoRia flag, so that
        /// flag still feeds the test id even though IsMivoria is marked Obsolete.
        /// </summary>
        [CpGroup]
        [CpValueType(null)]
        TestId TestId { get; set; }

        string TransactionScript { get; set; }

        /// <summary>
        /// A list of URLs, though the read-only form maps it from the Url property together with
        /// MonitorTypeBitFlags.
        /// </summary>
        IList<Uri> Urls { get; set; }
    }
}
