/*
 * Converts one step's results into a SyntheticNodeTestResultsData record through a single
 * AutoMapper map registered in the constructor. Every timing and page-quality field is computed by
 * a resolver from the step's page metrics dictionary. That dictionary is replaced by null when the
 * step has no page result. Document, DOM and paint timing resolvers are built with a timing
 * provider taken from a shared singleton, and the rest are given by type for AutoMapper to create.
 * After the fields are set, an after-map step copies the step name out of the step's other data.
 */
using System.Collections.Generic;
using MivoRia.Agent.Monitor.Domain.Entities;
using MivoRia.Agent.Monitor.Sdk.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Synthetic.Library.AutoMapper.Utilities;

namespace MivoRia.Hawk.Synthetic.Library.AutoMapper
{
    public class SyntheticNodeTestResultsDataProfile : global::AutoMapper.Profile
    {
        #region Properties, Instance Variables and Variables

        /// <summary>
        /// A fixed string, so the profile's name stays the same if the class is renamed or moved.
        /// </summary>
        public override string ProfileName
        {
            get { return "SyntheticNodeTestResultsDataProfile"; }
        }

        /// <summary>
        /// Reads the singleton on every access. The constructor reads it once for each resolver it
        /// builds, so those resolvers keep whatever provider the singleton returned while the
        /// profile was being constructed.
        /// </summary>
        private ITimingProvider _timingProvider
        {
            get { return TemporaryManualContainerSingleton.Instance.Agent20TimeConversionProvider; }
        }

        #endregion Properties, Instance Variables and Variables

        #region Constructors and Destructors

        public SyntheticNodeTestResultsDataProfile()
        {
            // Each source selector yields PageResult.PageMetrics, or null when PageResult is null,
            // so each resolver gets a dictionary that may be null instead of the map failing on a
            // step without a page result. AutoMapper creates the resolvers named as type
            // arguments, while the ones passed as instances are created here, once, with the
            // timing provider.
            CreateMap<IStepResults, SyntheticNodeTestResultsData>()
                .ForMember(dest => dest.AboveTheFoldTimeMSec, opt => opt.MapFrom<FoldTimeResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .ForMember(dest => dest.ActualRuntime, opt => opt.MapFrom<PageActualRunTimeResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .ForMember(dest => dest.AverageFramesPerSecond, opt => opt.MapFrom<AverageFramesPerSecondResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .ForMember(dest => dest.CumulativeLayoutShift, opt => opt.MapFrom<CumulativeLayoutShiftResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .ForMember(dest => dest.DocumentCompleteTimeMSec, opt => opt.MapFrom(new DocCompleteTimeResolver(_timingProvider), src => src.PageResult != null ? src.PageResult.PageMetrics : null))
                .ForMember(dest => dest.DomContentLoadedEventTimeMSec, opt => opt.MapFrom(new DomContentLoadedTimeResolver(_timingProvider), src => src.PageResult != null ? src.PageResult.PageMetrics : null))
                .ForMember(dest => dest.DomInteractiveTimeMSec, opt => opt.MapFrom(new DomInteractiveTimeResolver(_timingProvider), src => src.PageResult != null ? src.PageResult.PageMetrics : null))
                .ForMember(dest => dest.DomTimeMSec, opt => opt.MapFrom(new DomTimeResolver(_timingProvider), src => src.PageResult != null ? src.PageResult.PageMetrics : null))
                .ForMember(dest => dest.FirstContentfulPaintTimeMSec, opt => opt.MapFrom(new FirstContentfulPaintTimeResolver(_timingProvider), src => src.PageResult != null ? src.PageResult.PageMetrics : null))
                .ForMember(dest => dest.VisuallyCompleteTimeMSec, opt => opt.MapFrom(new VisuallyCompleteTimeResolver(_timingProvider), src => src.PageResult != null ? src.PageResult.PageMetrics : null))
                .ForMember(dest => dest.FirstPaintTimeMSec, opt => opt.MapFrom(new FirstPaintTimeResolver(_timingProvider), src => src.PageResult != null ? src.PageResult.PageMetrics : null))
                .ForMember(dest => dest.LargestContentfulPaintTimeMSec, opt => opt.MapFrom<LargestContentfulPaintResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .ForMember(dest => dest.TimeToInteractiveMSec, opt => opt.MapFrom<TimeToInteractiveResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .ForMember(dest => dest.TitleTimeMSec, opt => opt.MapFrom<TitleTimeResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .ForMember(dest => dest.TotalBlockingTimeMSec, opt => opt.MapFrom<TotalBlockingTimeResolver, IReadOnlyDictionary<string, object>>(s => s.PageResult != null ? s.PageResult.PageMetrics : null))
                .AfterMap((src_, dst_) =>
                {
                    // The cast throws InvalidCastException unless the destination object is a
                    // SyntheticNodeEmulatedTestResultsData at run time. When OtherData has no
                    // step-name entry, TryGetValue returns false and StepName is set to null,
                    // replacing any earlier value.
                    string stepName;
                    ((SyntheticNodeEmulatedTestResultsData)dst_).StepName = src_.OtherData.TryGetValue("common.results.tx.step-name", out stepName)
                        ? stepName
                        : null;
                });
        }

        #endregion Constructors and Destructors
    }
}
