/*
 * Turns one synthetic node test into a pair of a converted base test and the exception met on the
 * way. Convert first picks the concrete test type, either from the legacy filter or from the
 * prioritized monitor flags looked up in the scheme table, and then asks the mapper to build that
 * type. A DtoConversionException from that mapping is kept in the pair. CreateEmptyBaseTest then
 * builds a shell holding only ids and management values, so the caller still gets an entity.
 * BaseTestConverter2 differs only in getting its filter from a factory.
 */
using AutoMapper;

using MivoRia.Agent.Domain.Entities.Hawk.Enumerations;
using MivoRia.Agent.Domain.Entities.Hawk.Interfaces;
using MivoRia.Agent.Domain.Entities.Test.Interfaces;
using MivoRia.Agent.Domain.ValueTypes.Tests;
using MivoRia.Agent.Dto.Exceptions;
using MivoRia.Agent.Dto.Interfaces;
using MivoRia.Agent.Dto.Interfaces.Factories;
using MivoRia.Agent.Serializer.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MivoRia.Agent.Dto.Internal.AutoMapper.Converters
{
    public class BaseTestConverter : ITypeConverter<ISyntheticNodeTest, Tuple<IBaseTest, Exception>>
    {
        public BaseTestConverter(IDtoEntityFactory factory, ITestMonitorTypePrioritizerBo typePrioritizer, IMonitorTypeSchemeIdTable monitorTypeSchemeIdTable, ILegacyMonoTestFilter filter) { this.Factory = factory; this.TypePrioritizer = typePrioritizer; this.MonitorTypeSchemeIdTable = monitorTypeSchemeIdTable; this.LegacyMonoTestFilter = filter; }
        protected IDtoEntityFactory Factory { get; }
        protected ITestMonitorTypePrioritizerBo TypePrioritizer { get; }
        protected IMonitorTypeSchemeIdTable MonitorTypeSchemeIdTable { get;}
        protected ILegacyMonoTestFilter LegacyMonoTestFilter { get; }
        public Tuple<IBaseTest, Exception> Convert(ISyntheticNodeTest source, Tuple<IBaseTest, Exception> destination, ResolutionContext context)
        {
            if (source == null) { throw new ArgumentNullException("Null ISyntheticNodeTest passed into Convert"); }
            MonitorSetId monitorSetId = new MonitorSetId(source.GroupNumber);
            // The prioritized sequence feeds GetPrimaryTestType, which takes its first entry that
            // is not one of the two excluded flags.
            IEnumerable<AvailableMonitorTypeFlags> prioritizedMonitorTypes = this.TypePrioritizer.GetPrioritizedMonitorTypes(source.MonitorTypeBitFlags);
            Type primaryTestType;
            try
            {
                primaryTestType = this.LegacyMonoTestFilter.IsLegacyMonoTest(source) ? typeof(ILegacyMonoTest)
                                                                                      : this.GetPrimaryTestType(prioritizedMonitorTypes);
            }
            // Only a test whose flags are empty or hold just bits 17 and 32 yields a pair here; an
            // unknown monitor type still throws.
            catch (Exception ex) when ((ex is ArgumentException || ex is InvalidOperationException)
                                       && (source.MonitorTypeBitFlags & ~(AvailableMonitorTypeFlags)((1ul << 17) | (1ul << 32))) == 0)
            { return Tuple.Create<IBaseTest, Exception>(null, ex); }
            IBaseTest baseTest = null;
            Exception outputException = null;
            try
            {
                // The mapper runs whatever converter is registered for primaryTestType. Only
                // DtoConversionException is caught below, so any other failure leaves Convert.
                baseTest = (IBaseTest)context.Mapper.Map(source, destination, typeof(ISyntheticNodeTest), primaryTestType);
            }
            catch (DtoConversionException ex)
            {
                outputException = ex;
                // The shell reuses primaryTestType, so a mapping failure still yields an entity of
                // the chosen type. If building the shell also fails, both exceptions are joined in
                // an AggregateException and the base test stays null.
                try { baseTest = this.CreateEmptyBaseTest(source, primaryTestType); }
                catch (DtoConversionException e) { outputException = new AggregateException(ex, e); }
            }
            return Tuple.Create<IBaseTest, Exception>(baseTest, outputException);
        }
        /// <summary>
        /// Fills the two sub-objects the factory leaves empty, then copies ids and timing values
        /// straight from the source. A bad test id surfaces as a DtoConversionException through
        /// CreateTestId.
        /// </summary>
        protected virtual IBaseTest CreateEmptyBaseTest(ISyntheticNodeTest source, Type primaryTestType)
        {
            var convertedTestMutable = (IBaseTestMutable)this.Factory.Create(primaryTestType);
            convertedTestMutable.Test = this.Factory.Create<ITestSettings>();
            convertedTestMutable.TestManagement = this.Factory.Create<ITestManagement>();
            ((ITestSettingsMutable)convertedTestMutable.Test).TestId = CreateTestId(source.TestId, source.InstantaneousId);
            var testManagement = (ITestManagementMutable)convertedTestMutable.TestManagement;
            testManagement.GroupNumber = (int)source.GroupNumber;
            testManagement.ActualRuntime = source.ActualRuntime;
            testManagement.ReportWindowTime = source.ReportWindowTime;
            testManagement.ExpectedRuntime = source.ExpectedRuntime;
            testManagement.NodeLocationId = new LocationId((long)source.SyntheticLocationId);
            testManagement.MonitorTypeBitFlags = source.MonitorTypeBitFlags;
            testManagement.DivisionId = new DivisionId((long)source.DivisionId);
            return (IBaseTest)convertedTestMutable;
        }
        protected virtual Type GetPrimaryTestType(IEnumerable<AvailableMonitorTypeFlags> monitorTypes)
        {
            // An empty sequence throws ArgumentException here, and a sequence holding only the two
            // excluded flags makes First throw InvalidOperationException. Convert turns either
            // into a null-entity pair only when the source flags hold nothing outside those bits.
            // For example, flags equal to 1<<17 leave 0 after the mask, so Convert returns (null,
            // ex).
            if (monitorTypes.Count() == 0) { throw new ArgumentException("No valid AvailableMonitorTypeFlags can be extracted from monitorTypes"); }
            var priorityMonitorType = monitorTypes.Where(monitorType => monitorType != (AvailableMonitorTypeFlags)(1ul << 17)
                                                                    &&  monitorType != (AvailableMonitorTypeFlags)(1ul << 32)).First();
            Type primaryTestType = this.MonitorTypeSchemeIdTable.GetPrimaryTestType(priorityMonitorType);
            return primaryTestType;
        }
        /// <summary>
        /// ArgumentOutOfRangeException derives from ArgumentException, so its catch must come
        /// first. Both rethrow as DtoConversionException carrying both ids, and the server id
        /// passed is always 0.
        /// </summary>
        private static TestId CreateTestId(long testId, long instantTestId)
        {
            try { return new TestId(testId: testId, instantTestId: instantTestId, serverTestId: 0); }
            catch (ArgumentOutOfRangeException e) { ThrowDtoConversionException(e, testId, instantTestId); }
            catch (ArgumentException e) { ThrowDtoConversionException(e, testId, instantTestId); }
            // ThrowDtoConversionException always throws, so this return exists only because the
            // compiler cannot see that.
            return TestId.Invalid;
        }
        private static void ThrowDtoConversionException(Exception innerEx, long testId, long instantTestId) {
            // The exception names the source and target TestId properties, reads their types by
            // reflection and shows the ids as "testId; instantTestId".
            throw new DtoConversionException 
            (
                sourceEntityName: nameof(ISyntheticNodeTest),
                sourcePropertyName: nameof(ISyntheticNodeTest.TestId),
                sourcePropertyType: typeof(ISyntheticNodeTest).GetProperty(nameof(ISyntheticNodeTest.TestId)).PropertyType.ToString(),
                sourceValue: $"{testId}; {instantTestId}",
                targetEntityName: nameof(ITestSettings),
                targetPropertyName: nameof(ITestSettings.TestId),
                targetPropertyType: typeof(ITestSettings).GetProperty(nameof(ITestSettings.TestId)).PropertyType,
                innerException: innerEx
            );
        }
    }

    public class BaseTestConverter2 : BaseTestConverter
    {
        public BaseTestConverter2(IDtoEntityFactory factory, ITestMonitorTypePrioritizerBo typePrioritizer, IMonitorTypeSchemeIdTable monitorTypeSchemeIdTable, ILegacyMonoTestFilterFactory filterFactory) :
            base(factory, typePrioritizer, monitorTypeSchemeIdTable, CreateTestFilter(filterFactory)) { }
        /// <summary>
        /// Static because it runs inside the base-constructor call, before the instance exists. A
        /// null factory throws rather than passing a null filter to the base.
        /// </summary>
        protected static ILegacyMonoTestFilter CreateTestFilter(ILegacyMonoTestFilterFactory filterFactory) { if (filterFactory == null) { throw new ArgumentNullException("filterFactory"); } return filterFactory.Create(); }
    }
}
