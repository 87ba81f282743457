/*
 * Maps an IStepResults into a SyntheticNodeTestResultsData, filling each page timing and metric
 * member from the step's PageResult.PageMetrics dictionary. When PageResult is null the resolvers
 * receive a null dictionary instead of a throw. Some members use resolver types that AutoMapper
 * constructs itself; the timing members go through private helpers that build a resolver around
 * the shared timing provider. After member mapping, two AfterMap steps copy the step name and
 * actual runtime out of OtherData.
 */
using System;
using System.Collections.Generic;
using AutoMapper;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Agent.Services.TestEng.Legacy.AutoMapper.Utilities;
using MivoRia.Agent.Services.TestEng.Legacy.Internal;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Services.TestEng.Legacy.AutoMapper
{
    public class SyntheticNodeTestResultsDataProfile : Profile
    {
        /// <summary>
        /// No field caches the provider: each read goes back to the singleton, so the singleton
        /// must already hold it when the helpers below run.
        /// </summary>
        private ITimingProvider _timingProvider => TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider;
        /// <summary>
        /// A fixed name, so the profile has a stable name for AutoMapper whatever the class is
        /// called.
        /// </summary>
        public override string ProfileName { get { return "SyntheticNodeTestResultsDataProfile"; } }

        public SyntheticNodeTestResultsDataProfile()
        {
            // The generic MapFrom<TResolver, TSourceMember> form lets AutoMapper create the
            // resolver. The first AfterMap casts the destination to
            // SyntheticNodeEmulatedTestResultsData, so mapping to any other destination type
            // throws InvalidCastException. Both AfterMap steps read OtherData, which must be
            // non-null. A missing step-name key leaves StepName null, and a missing runtime key
            // leaves ActualRuntime at default(DateTime).
            CreateMap<IStepResults, SyntheticNodeTestResultsData>()
                .ForMember(dest => dest.AboveTheFoldTimeMSec, src => src.MapFrom<FoldTimeResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .ForMember(dest => dest.AverageFramesPerSecond, src => src.MapFrom<AverageFramesPerSecondResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .ForMember(dest => dest.CumulativeLayoutShift, src => src.MapFrom<CumulativeLayoutShiftResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .ForMember(dest => dest.DocumentCompleteTimeMSec, opt => DocumentCompleteTimeMSec(opt))
                .ForMember(dest => dest.DomContentLoadedEventTimeMSec, opt => DomContentLoadedEventTimeMSec(opt))
                .ForMember(dest => dest.DomInteractiveTimeMSec, opt => DomInteractiveTimeMSec(opt))
                .ForMember(dest => dest.DomTimeMSec, opt => DomTimeMSec(opt))
                .ForMember(dest => dest.FirstContentfulPaintTimeMSec, opt => FirstContentfulPaintTimeMSec(opt))
                .ForMember(dest => dest.VisuallyCompleteTimeMSec, opt => VisuallyCompleteTimeMSec(opt))
                .ForMember(dest => dest.FirstPaintTimeMSec, opt => FirstPaintTimeMSec(opt))
                .ForMember(dest => dest.LargestContentfulPaintTimeMSec, src => src.MapFrom<LargestContentfulPaintResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .ForMember(dest => dest.ScriptErrorDictionary, src => src.MapFrom<ScriptErrorDictionaryResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .ForMember(dest => dest.TimeToInteractiveMSec, src => src.MapFrom<TimeToInteractiveResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .ForMember(dest => dest.TitleTimeMSec, src => src.MapFrom<TitleTimeResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .ForMember(dest => dest.TotalBlockingTimeMSec, src => src.MapFrom<TotalBlockingTimeResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .AfterMap((src_, dst_) => { ((SyntheticNodeEmulatedTestResultsData)dst_).StepName = (src_.OtherData.TryGetValue("common.results.tx.step-name", out string stepName) ? stepName : null); })
                .AfterMap((src_, dst_) => { dst_.ActualRuntime = (src_.OtherData.TryGetValue("common.results.metrics.step-actual-runtime.epoch-seconds", out DateTime actualRuntime) ? actualRuntime : default); })
                ;
        }

        /// <summary>
        /// The destination here is a non-nullable int, unlike the int? members, so the resolver
        /// must always give a value, even for a null dictionary.
        /// </summary>
        private void DocumentCompleteTimeMSec(IMemberConfigurationExpression<IStepResults, SyntheticNodeTestResultsData, int> opt)
        {
            // One resolver instance is built per configuration and reused for every mapping of
            // this member.
            var resolver = new DocCompleteTimeResolver(_timingProvider);

            // The null check keeps a step with no page data from throwing, and hands null to the
            // resolver instead.
            opt.MapFrom(resolver,
               m => m.PageResult != null
               ? m.PageResult.PageMetrics
               : null
               );
        }

        /// <summary>
        /// Builds the DOM-content-loaded resolver around the timing provider, and maps from
        /// PageMetrics, or null when there is no PageResult.
        /// </summary>
        private void DomContentLoadedEventTimeMSec(IMemberConfigurationExpression<IStepResults, SyntheticNodeTestResultsData, int?> opt)
        {
            var resolver = new DomContentLoadedTimeResolver(_timingProvider);

            opt.MapFrom(resolver, m =>
            m.PageResult != null
            ? m.PageResult.PageMetrics
            : null
            );
        }

        /// <summary>
        /// Same shape as the helper above, for the DOM-interactive time, with an int? destination.
        /// </summary>
        private void DomInteractiveTimeMSec(IMemberConfigurationExpression<IStepResults, SyntheticNodeTestResultsData, int?> opt)
        {
            var resolver = new DomInteractiveTimeResolver(_timingProvider);

            opt.MapFrom(resolver, m =>
            m.PageResult != null
            ? m.PageResult.PageMetrics
            : null
            );
        }

        /// <summary>
        /// The destination is a non-nullable int, like the document-complete time, so a null
        /// dictionary must still resolve to a number.
        /// </summary>
        private void DomTimeMSec(IMemberConfigurationExpression<IStepResults, SyntheticNodeTestResultsData, int> opt)
        {
            var resolver = new DomTimeResolver(_timingProvider);

            opt.MapFrom(resolver, m =>
            m.PageResult != null
            ? m.PageResult.PageMetrics
            : null
            );
        }

        /// <summary>
        /// Binds the first-contentful-paint resolver, which holds the timing provider, to
        /// PageMetrics, or to null without a PageResult.
        /// </summary>
        private void FirstContentfulPaintTimeMSec(IMemberConfigurationExpression<IStepResults, SyntheticNodeTestResultsData, int?> opt)
        {
            var resolver = new FirstContentfulPaintTimeResolver(_timingProvider);

            opt.MapFrom(resolver,
               m => m.PageResult != null
               ? m.PageResult.PageMetrics
               : null
               );
        }
        /// <summary>
        /// Maps the visually-complete time through its resolver, with the same null guard on
        /// PageResult.
        /// </summary>
        private void VisuallyCompleteTimeMSec(IMemberConfigurationExpression<IStepResults, SyntheticNodeTestResultsData, int?> opt)
        {
            var resolver = new VisuallyCompleteTimeResolver(_timingProvider);

            opt.MapFrom(resolver,
               m => m.PageResult != null
               ? m.PageResult.PageMetrics
               : null
               );

        }

        /// <summary>
        /// Maps the first-paint time, the last of the helpers built on the timing provider, with
        /// the same null guard.
        /// </summary>
        private void FirstPaintTimeMSec(IMemberConfigurationExpression<IStepResults, SyntheticNodeTestResultsData, int?> opt)
        {
            var resolver = new FirstPaintTimeResolver(_timingProvider);

            opt.MapFrom(resolver,
               m => m.PageResult != null
               ? m.PageResult.PageMetrics
               : null
               );
        }
    }
}
