/*
 * Holds an SSH test's state on top of BaseTest and adds one flags value. The public property and
 * the explicit feature interface both read and write that same value.
 */
#region Usings

using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Domain.ValueTypes.Time;
using MivoRia.Hawk.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Hawk.Agent.Domain.Entities.Test.Interfaces;

#endregion

namespace MivoRia.Hawk.Agent.Domain.Entities.Test.Models
{
    internal class SshTest : BaseTest, ISshTest, ISshTestMutable, IFtpTestBitFlagsFeatureMutable
    {
        public AvailableFtpTestFlag FtpTestBitFlags { get; set; }

        AvailableFtpTestFlag IFtpTestBitFlagsFeatureMutable.FtpTestBitFlags
        {
            get => FtpTestBitFlags;
            set => FtpTestBitFlags = value;
        }
    }
}
