/*
 * Holds one site's sonar group entry (site id, site type, host, host regex pattern and endpoint
 * desktop app), built from a FeederGlimpseSite, copied from another instance, or filled with
 * random values. It round-trips through a string-keyed JsonObject dictionary, and the binary path
 * runs the base versioned step and then embeds that same dictionary as BSON. IsEndUser and
 * IsInstantTestSite are not stored but derived from SiteType; IsEndUser is still written out, and
 * on read a true value forces SiteType to EndUser. Randomize clears the instance first and then
 * draws each field using the static parameters and the keys declared here. The monitor methods
 * render the fields as an HTML table header and row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [Serializable]
    [DataContract]
    public class GlimpseSonarGroupEntityData
        : BaseVersionedData, ICloneable, IEquatable<GlimpseSonarGroupEntityData>, IJsonReaderWriter, IJsonReader,
            IJsonWriter, IRandomize
    {
        /// <summary>
        /// Randomize sets EndpointDesktopApp only when the drawn version is above 3, so this value
        /// of 4 is the lowest randomized version that carries a desktop app.
        /// </summary>
        public const byte CurrentVersionValue = 4;
        public const String ClassName = "GlimpseSonarGroupEntityData";

        /// <summary>
        /// Each key is the class name plus a field suffix, for example
        /// "GlimpseSonarGroupEntityData.Host". Randomize and GetVersionParameters look up per-field
        /// parameters by these names, and the Host and HostRegexPattern setters also pass them to
        /// ConfigParameter.SetMember.
        /// </summary>
        public const String RandomizeVersionKey = ClassName + ".Version";
        public const String RandomizeHostKey = ClassName + ".Host";
        public const String RandomizeHostRegexPatternKey = ClassName + ".HostRegexPattern";
        public const String RandomizeSiteIdKey = ClassName + ".SiteId";
        public const String RandomizeSiteTypeKey = ClassName + ".SiteType";
        public const String RandomizeEndpointDesktopAppKey = ClassName + ".EndpointDesktopApp";

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);


        private static readonly RandomizeParameter RandomizeHost =
            new EnglishStringRandomizeParameter(RandomizeHostKey,
                8,
                32);

        private static readonly RandomizeParameter RandomizeHostRegexPattern =
            new EnglishStringRandomizeParameter(RandomizeHostRegexPatternKey,
                8,
                32);

        /// <summary>
        /// Only these three site types are offered, each cast to long, so randomized instances are
        /// drawn from SiteSonar, EndUser or InstantTest.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSiteType =
            new RandomizeParameter(RandomizeSiteTypeKey,
                (long) AvailableGlimpseSiteType.SiteSonar,
                (long) AvailableGlimpseSiteType.EndUser,
                (long) AvailableGlimpseSiteType.InstantTest);

        private static readonly RandomizeParameter RandomizeSiteId =
            new RandomizeParameter(RandomizeSiteIdKey, 1L, 10L);

        /// <summary>
        /// The candidate list is every enum value except NotAvailable, which is the value Clear
        /// uses to mean "no desktop app".
        /// </summary>
        private static readonly RandomizeParameter RandomizeEndpointDesktopApp =
            new RandomizeParameter(RandomizeEndpointDesktopAppKey,
                Enum.GetValues(typeof(AvailableGlimpseEndpointDesktopApp))
                    .Cast<AvailableGlimpseEndpointDesktopApp>()
                    .Where(app => app != AvailableGlimpseEndpointDesktopApp.NotAvailable)
                    .Select(e => (long)e)
                    .ToArray());

        private const String JsonKeyEndpointDesktopApp = "desktop_app";

        /// <summary>
        /// The key "host-tr" holds Host, while "host" holds HostRegexPattern; the key names do not
        /// follow the property names, and changing either one changes the serialized format.
        /// </summary>
        private const String JsonKeyHost = "host-tr";
        private const String JsonKeyHostRegexPattern = "host";
        private const String JsonKeyIsEndUser = "is_end_user";
        private const String JsonKeySiteId = "site_id";
        private const String JsonKeySiteType = "site_type";

        public AvailableGlimpseEndpointDesktopApp EndpointDesktopApp { get; set; }

        private int _siteId;

        private String _host;

        public String Host
        {
            get { return _host; }
            set
            {
                // Assignments through this setter go through ConfigParameter.SetMember with 255
                // and the randomize key. The copy constructor and Clear write _host directly and
                // skip that call.
                ConfigParameter.SetMember(ref _host, value, 255,
                    RandomizeHostKey);
            }
        }

        private String _hostRegexPattern;

        public String HostRegexPattern
        {
            get { return _hostRegexPattern; }
            set
            {
                ConfigParameter.SetMember(ref _hostRegexPattern, value,
                    255, RandomizeHostRegexPatternKey);
            }
        }

        /// <summary>
        /// This is computed from SiteType on each read, so assigning SiteType is the only way to
        /// change it.
        /// </summary>
        public bool IsEndUser
        {
            get { return SiteType == AvailableGlimpseSiteType.EndUser; }
        }

        public bool IsInstantTestSite
        {
            get { return SiteType == AvailableGlimpseSiteType.InstantTest; }
        }

        public int SiteId
        {
            get { return _siteId; }
            set { _siteId = value; }
        }

        public AvailableGlimpseSiteType SiteType { get; set; }


        #region implementation of BaseVersionedData

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// Write(out JsonObject) uses this only as the initial capacity of its dictionary.
        /// </summary>
        public override int DictionaryCapacity
        {
            get { return 11; }
        }

        #endregion

        /// <summary>
        ///     Initializes a new instance of the <see cref="GlimpseSonarGroupEntityData" /> class.
        /// </summary>
        public GlimpseSonarGroupEntityData() : base()
        {
        }

        /// <summary>
        ///     Creates a copy to this instance of GlimpseSonarGroupEntityData.
        /// </summary>
        /// <param name="copyFrom"></param>
        public GlimpseSonarGroupEntityData(GlimpseSonarGroupEntityData copyFrom) : base(copyFrom)
        {
            // The fields are copied directly rather than through the setters, so copied strings do
            // not pass through SetMember again.
            EndpointDesktopApp = copyFrom.EndpointDesktopApp;
            _host = copyFrom._host;
            _hostRegexPattern = copyFrom._hostRegexPattern;
            SiteType = copyFrom.SiteType;
            _siteId = copyFrom._siteId;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="GlimpseSonarGroupEntityData" /> class.
        /// </summary>
        public GlimpseSonarGroupEntityData(FeederGlimpseSite site)
        {
            _siteId = site.Id;
            SiteType = site.GlimpseSiteType;

            // Host and pattern are taken only for non-EndUser sites, so an EndUser site keeps both
            // as null, the same as in Randomize.
            if (!IsEndUser)
            {
                Host = site.Host;
                HostRegexPattern = site.HostRegexPattern;
            }

            EndpointDesktopApp = site.EndpointDesktopApp;
        }

        public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version,
            IDictionary<String, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility and supplies this class's current version and version
            // key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                RandomizeVersionKey);
        }

        /// <summary>
        ///     Clones the current object. Implementation of the ICloneable interface
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            return new GlimpseSonarGroupEntityData(this);
        }

        #region Serialization Overrides

        #region Write

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // The base binary data is written first and the BSON body second; Read(BinaryReader)
            // reads them back in the same order, so the two methods must stay in step.
            JsonObject.WriteBson(this, writer, true, CurrentVersionValue);
        }

        public virtual void Write(out JsonObject writer)
        {
            IDictionary<string, JsonObject> dictionary =
                new Dictionary<string, JsonObject>(DictionaryCapacity);
            Write(dictionary);
            writer = new JsonObject(dictionary);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // Together with the version, six entries are written. is_end_user duplicates
            // information already held in site_type, and site_type and desktop_app are narrowed to
            // byte.
            WriteVersionWithKeyCasing(writer, false);
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonKeyHost, _host)
                .AddEntry(JsonKeyHostRegexPattern, _hostRegexPattern)
                .AddEntry(JsonKeyIsEndUser, IsEndUser)
                .AddEntry(JsonKeySiteId, _siteId)
                .AddEntry(JsonKeySiteType, (byte) SiteType)
                .AddEntry(JsonKeyEndpointDesktopApp, (byte) EndpointDesktopApp);
        }

        #endregion

        #region Read

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            JsonObject.ReadBson(this, reader, true);
        }

        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();
            Read(reader.DictionaryObject);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            ReadWithKeyCasing(reader, false);
            var deserializer = new JsonDeserializer(reader);
            // Both strings are assigned through the property setters, so values read from JSON
            // pass through SetMember.
            Host = deserializer.GetString(JsonKeyHost);
            HostRegexPattern = deserializer.GetString(JsonKeyHostRegexPattern);
            SiteType = (AvailableGlimpseSiteType) deserializer.GetInt(JsonKeySiteType);
            // is_end_user overrides site_type. For example, a record with site_type SiteSonar and
            // is_end_user true is read back as EndUser.
            if (deserializer.GetBool(JsonKeyIsEndUser))
            {
                SiteType = AvailableGlimpseSiteType.EndUser;
            }

            _siteId = deserializer.GetInt(JsonKeySiteId);
            // Read as a byte to match the byte cast used in Write.
            EndpointDesktopApp = (AvailableGlimpseEndpointDesktopApp) deserializer.GetByte(JsonKeyEndpointDesktopApp);
        }

        /// <summary>
        /// These are the defaults Randomize starts from, so fields it does not draw keep these
        /// values: null hosts for EndUser, and NotAvailable for versions 3 and below.
        /// </summary>
        public void Clear()
        {
            _host = null;
            _hostRegexPattern = null;
            _siteId = 0;
            SiteType = AvailableGlimpseSiteType.SiteSonar;
            EndpointDesktopApp = AvailableGlimpseEndpointDesktopApp.NotAvailable;
        }

        #endregion

        #endregion

        #region Monitoring

        public override String GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            // The column order here must match the cell order in GetMonitorContent.
            writer.Table().Tr()
                .Th("Version").Th("Site-ID").Th("Site-Type").Th("Host").Th("Host-Regex").Th("Endpoint-Desktop-App")
                .TrEnd();

            return writer.ToString();
        }

        public override String GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Tr()
                .Td(Version)
                .Td(MonitorQuerySingleton.GetMonitorAnchor(FeederGlimpseSiteJob.Instance, _siteId))
                .Td(SiteType)
                .Td(_host)
                .Td(_hostRegexPattern)
                .Td(EndpointDesktopApp)
                .TrEnd();

            return writer.ToString();
        }

        #endregion

        #region Operator overrides

        public bool Equals(GlimpseSonarGroupEntityData other)
        {
            // Base data is compared first and then each stored field. The derived IsEndUser and
            // IsInstantTestSite are covered through SiteType.
            return base.Equals(other)
                   && String.Equals(_host, other._host)
                   && String.Equals(_hostRegexPattern, other._hostRegexPattern)
                   && _siteId.Equals(other._siteId)
                   && SiteType.Equals(other.SiteType)
                   && EndpointDesktopApp.Equals(other.EndpointDesktopApp);
        }

        #endregion

        #region Randomizable

        public void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            Clear();

            // The version is drawn before any other field and copied to a local variable because
            // it decides below whether a desktop app is drawn.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            var version = Version;

            _siteId = RandomizeUtility.RandomInt(parameters, RandomizeSiteId);

            SiteType = (AvailableGlimpseSiteType) RandomizeUtility.RandomByte(parameters, RandomizeSiteType);

            // Host and pattern get random values only when the drawn type is not EndUser; an
            // EndUser type keeps the nulls set by Clear.
            if (!IsEndUser)
            {
                Host = RandomizeUtility.RandomString(parameters, RandomizeHost);
                HostRegexPattern = RandomizeUtility.RandomString(parameters, RandomizeHostRegexPattern);
            }

            // For example, a drawn version of 3 leaves EndpointDesktopApp at NotAvailable from
            // Clear, while version 4 draws a value from RandomizeEndpointDesktopApp.
            if (version > 3)
            {
                EndpointDesktopApp =
                    (AvailableGlimpseEndpointDesktopApp) RandomizeUtility.RandomByte(parameters,
                        RandomizeEndpointDesktopApp);
            }
        }

        #endregion
    }
}
