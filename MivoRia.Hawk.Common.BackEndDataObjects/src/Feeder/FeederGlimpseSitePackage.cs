using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using EF = MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// A real-user (Glimpse) site package: the page-view and waterfall allowances, the Insight
    /// limits and the storage/feature bits (AvailableGlimpseSitePackageBitFlags) a site gets. A
    /// contract whose hard limit is reached gets a package without page views.
    /// </summary>
    public class FeederGlimpseSitePackage : BaseVersionedData, IKey, IName, IRandomize, IEquatable<FeederGlimpseSitePackage>
    {
        public const byte CurrentVersionValue = 1;
        private const int HoursPerDay = 24;
        private const int MinutesPerDay = 1440;

        public static readonly ConfigParameterIntegerLimits MaxWaterfallsPerDayLimits = new ConfigParameterIntegerLimits(100000, 0, int.MaxValue);
        public static readonly ConfigParameterIntegerLimits MaxPageViewsPerDayMaxLimits = new ConfigParameterIntegerLimits(100000000, 0, int.MaxValue);
        /// <summary>
        /// Caps for the per-interval calculations, starting as the limits' DefaultInt. As static
        /// fields, an assignment affects every package.
        /// </summary>
        public static int MaxWaterfallsPerDayMax = MaxWaterfallsPerDayLimits.DefaultInt;
        public static int MaxPageViewsPerDayMax = MaxPageViewsPerDayMaxLimits.DefaultInt;

        /// <summary>The package of sites that name none: event (RUM) tracking at the default allowances.</summary>
        public static readonly FeederGlimpseSitePackage DefaultEventPackage = new FeederGlimpseSitePackage { Name = "Default", MaxPageViewsPerDay = 10000, WaterfallSampleRate = 0.01f, MaxTracepoints = 5, MaxIndicators = 5 };

        /// <summary>
        /// RandomizeSmall spans 0 to 255, so the random sample rate spans 0 to 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter("FeederGlimpseSitePackage.Id", 1, int.MaxValue);
        private static readonly RandomizeParameter RandomizeSmall = new RandomizeParameter("FeederGlimpseSitePackage.Small", 0, 255);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter("FeederGlimpseSitePackage.Name", 1, 32);

        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// True by default, so a package built from no row counts as active.
        /// </summary>
        public bool IsActive { get; set; } = true;
        public int MaxPageViewsPerDay { get; set; }
        public float WaterfallSampleRate { get; set; }
        public byte MaxTracepoints { get; set; }
        public byte MaxIndicators { get; set; }
        public int GlimpseSitePackageBitFlags { get; set; }
        public long? EndpointMonitorTypeBitFlags { get; set; }
        public int? FreqSecDiagnostics { get; set; }
        public bool HasHardLimitBeenReached { get; set; }
        public DateTime ChangeDate { get; set; }
        /// <summary>The period the hard limit counts page views over: MaxPageViewsPerDay, MonthlyPageViews[month - 1] or YearlyPageViews.</summary>
        public AvailableGlimpsePricingModel PricingModel { get; set; }
        /// <summary>
        /// Index 0 is January. Write and Read assume exactly 12 entries.
        /// </summary>
        public long[] MonthlyPageViews { get; set; } = new long[12];
        public long YearlyPageViews { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;
        public object Key => Id;
        public bool HasOutageAnalyzer => 0 != (GlimpseSitePackageBitFlags & (int)AvailableGlimpseSitePackageBitFlags.OutageAnalyzer);
        public bool HasHardLimit => 0 != (GlimpseSitePackageBitFlags & (int)AvailableGlimpseSitePackageBitFlags.HasHardLimit);
        public bool HasProviderStorage => 0 != (GlimpseSitePackageBitFlags & (int)AvailableGlimpseSitePackageBitFlags.ProviderStorage);

        /// <summary>
        /// Only the flag changes here; MaxPageViewsPerDay keeps its value, whereas the row
        /// constructor sets it to 0.
        /// </summary>
        public void SetHasHardLimitBeenReached(bool reached) => HasHardLimitBeenReached = reached;

        public FeederGlimpseSitePackage() { }

        public FeederGlimpseSitePackage(EF.GlimpseSitePackage row) : this(row, false) { }

        /// <summary>A row of the LINQ to SQL context: the same columns as the EF row.</summary>
        public FeederGlimpseSitePackage(MivoRia.Hawk.Common.DataObjects.GlimpseSitePackage r) : this(r == null ? null : new EF.GlimpseSitePackage
        {
            Id = r.Id, Name = r.Name, StatusTypeId = r.StatusTypeId, MaxPageViewsPerDay = r.MaxPageViewsPerDay, WaterfallSampleRate = r.WaterfallSampleRate,
            MaxTracepoints = r.MaxTracepoints, MaxIndicators = r.MaxIndicators, GlimpseSitePackageBitFlags = r.GlimpseSitePackageBitFlags,
            EndpointMonitorTypeBitFlags = r.EndpointMonitorTypeBitFlags, FreqSecDiagnostics = r.FreqSecDiagnostics, ChangeDate = r.ChangeDate,
            GlimpsePricingModelId = r.GlimpsePricingModelId, MaxPageViewsYear = r.MaxPageViewsYear,
            MaxPageViewsMonthJan = r.MaxPageViewsMonthJan, MaxPageViewsMonthFeb = r.MaxPageViewsMonthFeb, MaxPageViewsMonthMar = r.MaxPageViewsMonthMar,
            MaxPageViewsMonthApr = r.MaxPageViewsMonthApr, MaxPageViewsMonthMay = r.MaxPageViewsMonthMay, MaxPageViewsMonthJun = r.MaxPageViewsMonthJun,
            MaxPageViewsMonthJul = r.MaxPageViewsMonthJul, MaxPageViewsMonthAug = r.MaxPageViewsMonthAug, MaxPageViewsMonthSep = r.MaxPageViewsMonthSep,
            MaxPageViewsMonthOct = r.MaxPageViewsMonthOct, MaxPageViewsMonthNov = r.MaxPageViewsMonthNov, MaxPageViewsMonthDec = r.MaxPageViewsMonthDec,
        }, false) { }

        public FeederGlimpseSitePackage(EF.GlimpseSitePackage row, bool hasHardLimitBeenReached)
        {
            // A null row keeps every default. The LINQ-row constructor passes null through to
            // here.
            if (row == null) return;
            Id = row.Id;
            Name = row.Name;
            IsActive = row.StatusTypeId == (byte)AvailableStatusType.Live;
            // A reached hard limit zeroes the daily allowance, which also gives
            // GetMaxWaterfallsPerMinute 0.
            MaxPageViewsPerDay = hasHardLimitBeenReached ? 0 : row.MaxPageViewsPerDay;
            WaterfallSampleRate = row.WaterfallSampleRate;
            MaxTracepoints = row.MaxTracepoints;
            MaxIndicators = row.MaxIndicators;
            GlimpseSitePackageBitFlags = row.GlimpseSitePackageBitFlags;
            EndpointMonitorTypeBitFlags = row.EndpointMonitorTypeBitFlags;
            FreqSecDiagnostics = row.FreqSecDiagnostics;
            HasHardLimitBeenReached = hasHardLimitBeenReached;
            ChangeDate = row.ChangeDate;
            PricingModel = (AvailableGlimpsePricingModel)row.GlimpsePricingModelId;
            // Null months and a null year read as 0.
            MonthlyPageViews = new[] { row.MaxPageViewsMonthJan, row.MaxPageViewsMonthFeb, row.MaxPageViewsMonthMar, row.MaxPageViewsMonthApr, row.MaxPageViewsMonthMay, row.MaxPageViewsMonthJun,
                row.MaxPageViewsMonthJul, row.MaxPageViewsMonthAug, row.MaxPageViewsMonthSep, row.MaxPageViewsMonthOct, row.MaxPageViewsMonthNov, row.MaxPageViewsMonthDec }.Select(v => v ?? 0L).ToArray();
            YearlyPageViews = row.MaxPageViewsYear ?? 0L;
        }

        public FeederGlimpseSitePackage(FeederGlimpseSitePackage copyFrom)
        {
            if (copyFrom == null) return;
            // A deep copy through the binary form: a field reaches the copy only if Write and Read
            // carry it. A null source keeps the defaults.
            using var stream = new MemoryStream();
            copyFrom.Write(new BinaryWriter(stream));
            stream.Position = 0;
            Read(new BinaryReader(stream));
        }

        /// <summary>Page views allowed per hour: the site's daily limit, else the package's, capped at the configured maximum.</summary>
        public static int GetMaxPageViewsPerInterval(FeederGlimpseSitePackage package, FeederGlimpseSite site)
        {
            // The site's own limit wins over any package, and the package passed wins over the
            // site's. 0 when none is set.
            var perDay = site?.MaxPageViewsPerDay ?? (package ?? site?.PackageToUse)?.MaxPageViewsPerDay ?? 0;
            // Rounded up: 10,000 per day gives 417 per hour.
            return (int)Math.Ceiling(Math.Min(perDay, MaxPageViewsPerDayMax) / (double)HoursPerDay);
        }

        /// <summary>Waterfalls allowed per minute: the sampled share of the daily page views, capped at the configured maximum.</summary>
        public static int GetMaxWaterfallsPerMinute(FeederGlimpseSitePackage package, FeederGlimpseSite site)
        {
            package ??= site?.PackageToUse;
            // No package or a non-positive rate means no waterfalls.
            if (package == null || package.WaterfallSampleRate <= 0f) return 0;
            // Uses the package's daily allowance, not the site's own MaxPageViewsPerDay.
            var perDay = Math.Min(package.MaxPageViewsPerDay * (double)package.WaterfallSampleRate, MaxWaterfallsPerDayMax);
            // Rounded up, so 10,000 × 0.01 = 100 per day still allows 1 per minute. A cap of
            // 100,000 per day allows 70.
            return (int)Math.Ceiling(perDay / MinutesPerDay);
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Id = parameters.RandomInt(RandomizeId);
            Name = parameters.RandomString(RandomizeName);
            // Page views draw from the same range as the id.
            MaxPageViewsPerDay = parameters.RandomInt(RandomizeId);
            WaterfallSampleRate = parameters.RandomByte(RandomizeSmall) / 255f;
            MaxTracepoints = parameters.RandomByte(RandomizeSmall);
            MaxIndicators = parameters.RandomByte(RandomizeSmall);
            GlimpseSitePackageBitFlags = parameters.RandomInt(RandomizeId);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            writer.Write(Id);
            BinaryFileUtility.WriteVarString1(writer, Name);
            writer.Write(IsActive);
            writer.Write(MaxPageViewsPerDay);
            writer.Write(WaterfallSampleRate);
            writer.Write(MaxTracepoints);
            writer.Write(MaxIndicators);
            writer.Write(GlimpseSitePackageBitFlags);
            // -1 stands for null, and Read turns any negative value into null.
            writer.Write(EndpointMonitorTypeBitFlags ?? -1L);
            writer.Write(FreqSecDiagnostics ?? -1);
            writer.Write(HasHardLimitBeenReached);
            writer.Write(ChangeDate.Ticks);
            writer.Write((byte)PricingModel);
            // Exactly 12 values, since Read reads a fixed 12.
            foreach (var pageViews in MonthlyPageViews) writer.Write(pageViews);
            writer.Write(YearlyPageViews);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            string name = null;
            Id = reader.ReadInt32();
            BinaryFileUtility.ReadVarString1(reader, ref name);
            Name = name;
            IsActive = reader.ReadBoolean();
            MaxPageViewsPerDay = reader.ReadInt32();
            WaterfallSampleRate = reader.ReadSingle();
            MaxTracepoints = reader.ReadByte();
            MaxIndicators = reader.ReadByte();
            GlimpseSitePackageBitFlags = reader.ReadInt32();
            var bitFlags = reader.ReadInt64();
            EndpointMonitorTypeBitFlags = bitFlags < 0 ? null : bitFlags;
            var freqSec = reader.ReadInt32();
            FreqSecDiagnostics = freqSec < 0 ? null : freqSec;
            HasHardLimitBeenReached = reader.ReadBoolean();
            ChangeDate = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            PricingModel = (AvailableGlimpsePricingModel)reader.ReadByte();
            MonthlyPageViews = Enumerable.Range(0, 12).Select(_ => reader.ReadInt64()).ToArray();
            YearlyPageViews = reader.ReadInt64();
        }

        /// <summary>Equal when every stored field is equal (compared through the binary form).</summary>
        public bool Equals(FeederGlimpseSitePackage other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;
            using var a = new MemoryStream();
            using var b = new MemoryStream();
            Write(new BinaryWriter(a));
            other.Write(new BinaryWriter(b));
            // Compares every serialized field, the base data included.
            return a.ToArray().AsSpan().SequenceEqual(b.ToArray());
        }

        public override bool Equals(object obj) => Equals(obj as FeederGlimpseSitePackage);

        /// <summary>
        /// Equal packages always share Id because Id is serialized, so hashing by Id agrees with
        /// Equals.
        /// </summary>
        public override int GetHashCode() => Id;

        public override string GetMonitorContent(MonitorFormat format)
        {
            var output = new HtmlWriter();
            output.TableKeyValueRecord("Package-ID", Id);
            output.TableKeyValueRecord(nameof(Name), Name);
            output.TableKeyValueRecord("Max-Page-Views-Per-Day", MaxPageViewsPerDay);
            output.TableKeyValueRecord("Waterfall-Sample-Rate", WaterfallSampleRate);
            output.TableKeyValueRecord("Has-Hard-Limit-Been-Reached", HasHardLimitBeenReached);
            return output.ToString();
        }
    }
}
