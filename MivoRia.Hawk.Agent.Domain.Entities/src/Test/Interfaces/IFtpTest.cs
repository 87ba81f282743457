/*
 * Defines an FTP test as a base test with an upload size. Its bit flags sit in a separate feature
 * interface, and each contract has a mutable counterpart with setters.
 */
using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Interfaces;

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces
{
    [SourceEntityMapping(typeof(ISyntheticNodeTest))]
    public interface IFtpTest : IBaseTest, IFtpTestBitFlagsFeature
    {
        /// <summary>
        /// ISyntheticNodeTest.FtpTestUploadFileSize
        /// </summary>
        [CpUnit]
        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "FtpTestUploadFileSize")]
        Bytes UploadFileSize { get; }
    }

    /// <summary>
    /// Mapped onto ISyntheticNodeTest by itself, apart from IFtpTest, and matched by
    /// IFtpTestBitFlagsFeatureMutable in the mutable hierarchy.
    /// </summary>
    [CpAddon]
    [SourceEntityMapping(typeof(ISyntheticNodeTest))]
    public interface IFtpTestBitFlagsFeature
    {
        /// <summary>
        /// ISyntheticNodeTest.FtpTestBitFlags
        /// </summary>

        [SourceEntityMapping(typeof(ISyntheticNodeTest), PropertyName = "FtpTestBitFlags")]
        AvailableFtpTestFlag FtpTestBitFlags { get; }
    }

    [CpAddon]
    public interface IFtpTestBitFlagsFeatureMutable
    {
        AvailableFtpTestFlag FtpTestBitFlags { get; set; }
    }

    /// <summary>
    /// Keeps the CpUnit marker on UploadFileSize to match the read-only form.
    /// </summary>
    public interface IFtpTestMutable : IBaseTestMutable, IFtpTestBitFlagsFeatureMutable
    {
        [CpUnit]
        Bytes UploadFileSize { get; set; }
    }
}
