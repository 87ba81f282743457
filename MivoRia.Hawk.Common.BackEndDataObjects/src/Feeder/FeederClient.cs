using System;
using System.Collections.Generic;
using System.IO;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using EF = MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A client (account) of the client table: its partition, feature bits (SettingsBitFlags,
    /// AvailableFeatures), test-size price threshold (MB) and the contracts the client feeder
    /// attaches: pricing model, storage, RUM (sonar) and Internet-weather licences.
    /// </summary>
    public class FeederClient : BaseVersionedData, IKey, IName
    {
        public const byte CurrentVersionValue = 1;
        private const int BytesPerMegabyte = 1024 * 1024;

        private readonly List<FeederGlimpseSonarLicenseContract> _listGlimpseSonarLicenseContracts = new List<FeederGlimpseSonarLicenseContract>();
        private readonly List<FeederBusinessLicenseContract> _listInternetWeatherContracts = new List<FeederBusinessLicenseContract>();
        private readonly List<FeederBusinessLicenseContract> _listGlimpseSonarContracts = new List<FeederBusinessLicenseContract>();
        private readonly List<FeederBusinessLicenseContract> _listGlimpseWebContracts = new List<FeederBusinessLicenseContract>();

        public int Id { get; set; }
        public int PartitionId { get; set; }
        public string Name { get; set; }
        public bool IsActive { get; set; }
        public long SettingsBitFlags { get; set; }
        public long SettingsBitFlags2 { get; set; }
        public long SettingsBitFlags3 { get; set; }
        public short TestSizePriceThreshold { get; set; }
        public byte? PricingModelId { get; set; }
        public FeederStorage Storage { get; set; }
        public DateTime ChangeDate { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;
        public object Key => Id;
        /// <summary>
        /// Converts megabytes to bytes: a threshold of 5 gives 5 * 1,048,576 = 5,242,880.
        /// </summary>
        public int TestSizePriceThresholdBytes => TestSizePriceThreshold * BytesPerMegabyte;
        public bool IsOptedOutOfResearchAndDevelopment => HasFeature(AvailableFeatures.OptOutOfResearchAndDevelopment);
        public bool IsNodeToNodePublicEnabled => HasFeature(AvailableFeatures2.NodeToNodePublicNodesEnabled);
        public IList<FeederGlimpseSonarLicenseContract> ListGlimpseSonarLicenseContracts => _listGlimpseSonarLicenseContracts;
        public IList<FeederBusinessLicenseContract> ListInternetWeatherContracts => _listInternetWeatherContracts;

        public FeederClient() { }

        public FeederClient(int id) { Id = id; }

        public FeederClient(EF.Client row)
        {
            Id = row.Id;
            PartitionId = row.PartitionId;
            Name = row.Name;
            // Only the Live status counts as active.
            IsActive = row.StatusTypeId == (byte)AvailableStatusType.Live;
            SettingsBitFlags = row.SettingsBitFlags;
            SettingsBitFlags2 = row.SettingsBitFlags2;
            SettingsBitFlags3 = row.SettingsBitFlags3;
            TestSizePriceThreshold = row.TestSizePriceThreshold;
            ChangeDate = row.ChangeDate;
        }

        /// <summary>
        /// True if any bit of feature is set. Each feature enum tests its own flags field.
        /// </summary>
        public bool HasFeature(AvailableFeatures feature) => 0 != (SettingsBitFlags & (long)feature);

        public bool HasFeature(AvailableFeatures2 feature) => 0 != (SettingsBitFlags2 & (long)feature);

        public bool HasFeature(AvailableFeatures3 feature) => 0 != (SettingsBitFlags3 & (long)feature);

        /// <summary>Endpoint (Sonar) site types take Sonar contracts; all other site types take web contracts.</summary>
        public static bool IsSonarSiteType(AvailableGlimpseSiteType siteType) =>
            siteType == AvailableGlimpseSiteType.EndpointInstantTest || siteType == AvailableGlimpseSiteType.EndpointScheduledTest || siteType == AvailableGlimpseSiteType.EndpointDesktopApp;

        /// <summary>Adds a Glimpse business-licence contract with its package (Sonar or web).</summary>
        public bool AddGlimpseBusinessLicenseContract(bool isSonar, EF.BusinessLicenseContract record, EF.GlimpseSitePackage package)
        {
            if (record == null) return false;
            (isSonar ? _listGlimpseSonarContracts : _listGlimpseWebContracts).Add(new FeederBusinessLicenseContract(record, package));
            return true;
        }

        /// <summary>The package of the first active contract of the site's kind (Sonar or web) that runs at utcNow; null if none.</summary>
        public FeederGlimpseSitePackage LookupActiveContract(DateTime utcNow, FeederGlimpseSite site)
        {
            // A null site is treated as a web site.
            var contracts = site != null && IsSonarSiteType(site.GlimpseSiteType) ? _listGlimpseSonarContracts : _listGlimpseWebContracts;
            foreach (var contract in contracts)
            {
                // Contracts are checked in the order they were added. The first one that is
                // active, has a package and runs at utcNow wins.
                if (contract.IsActive && contract.Package != null && contract.IsMatch(utcNow)) return contract.Package;
            }
            return null;
        }

        public bool AddGlimpseSonarLicenseContract(EF.GlimpseSonarLicenseContract record, EF.GlimpseSitePackage package)
        {
            if (record == null) return false;
            _listGlimpseSonarLicenseContracts.Add(new FeederGlimpseSonarLicenseContract(record, package));
            return true;
        }

        /// <summary>Adds a finished contract with the licences gathered for it (a copy of the list is kept).</summary>
        public bool AddInternetWeatherBusinessLicenseContract(EF.BusinessLicenseContract record, List<EF.AssociatedInternetWeatherLicense> licenses)
        {
            if (record == null) return false;
            // The licence list is copied, so later changes to the caller's list do not reach the
            // contract. A null list gives an empty one.
            _listInternetWeatherContracts.Add(new FeederBusinessLicenseContract(record, new List<EF.AssociatedInternetWeatherLicense>(licenses ?? new List<EF.AssociatedInternetWeatherLicense>())));
            return true;
        }

        public bool AddInternetWeatherBusinessLicenseContractSelective(EF.BusinessLicenseContract record, EF.AssociatedInternetWeatherLicenseSelective license, out FeederBusinessLicenseContract contract)
        {
            // When record is null, contract is null and nothing is added.
            contract = record == null ? null : new FeederBusinessLicenseContract(record, license);
            if (contract == null) return false;
            _listInternetWeatherContracts.Add(contract);
            return true;
        }

        public override void Write(BinaryWriter writer)
        {
            // Read must consume the same fields in the same order. Storage and the contract lists
            // are not written; the client feeder attaches them.
            base.Write(writer);
            writer.Write(Id);
            writer.Write(PartitionId);
            BinaryFileUtility.WriteVarString1(writer, Name);
            writer.Write(IsActive);
            writer.Write(SettingsBitFlags);
            writer.Write(SettingsBitFlags2);
            writer.Write(SettingsBitFlags3);
            writer.Write(TestSizePriceThreshold);
            // byte.MaxValue stands for null, so a stored PricingModelId of 255 reads back as null.
            writer.Write(PricingModelId ?? byte.MaxValue);
            writer.Write(ChangeDate.Ticks);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            string name = null;
            Id = reader.ReadInt32();
            PartitionId = reader.ReadInt32();
            BinaryFileUtility.ReadVarString1(reader, ref name);
            Name = name;
            IsActive = reader.ReadBoolean();
            SettingsBitFlags = reader.ReadInt64();
            SettingsBitFlags2 = reader.ReadInt64();
            SettingsBitFlags3 = reader.ReadInt64();
            TestSizePriceThreshold = reader.ReadInt16();
            var pricingModelId = reader.ReadByte();
            PricingModelId = pricingModelId == byte.MaxValue ? null : pricingModelId;
            // Ticks are read back as UTC, whatever kind ChangeDate had when it was written.
            ChangeDate = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var output = new HtmlWriter();
            output.TableKeyValueRecord("Client-ID", Id);
            output.TableKeyValueRecord("Partition-ID", PartitionId);
            output.TableKeyValueRecord(nameof(Name), Name);
            output.TableKeyValueRecord("Is-Active", IsActive);
            output.TableKeyValueRecord("Pricing-Model-ID", PricingModelId);
            // This counts the Sonar licence contracts, not the Glimpse Sonar business contracts.
            output.TableKeyValueRecord("Count-Sonar-Contracts", _listGlimpseSonarLicenseContracts.Count);
            output.TableKeyValueRecord("Count-Internet-Weather-Contracts", _listInternetWeatherContracts.Count);
            return output.ToString();
        }
    }
}
