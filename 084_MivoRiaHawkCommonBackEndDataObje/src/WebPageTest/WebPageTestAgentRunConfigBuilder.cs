using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.WebPageTest
{
	/// <summary>
	/// Collects the options for one agent run into a JSON dictionary. Each Add method writes one
	/// key and returns this instance, so calls can be chained in any order before Build.
	/// </summary>
	public class WebPageTestAgentRunConfigBuilder
	{
		//Service specific params
		public const string KeyInstantDivisionId = "instant_division_id";
		public const string KeyInstantTestId = "instant_test_id";
		public const string KeySaasTestId = "saas_test_id";
		public const string KeySaasDeviceTypeId = "saas_device_type_id";
		public const string KeySaasNodeId = "saas_node_id";
		public const string KeySaasReportWindowStart = "saas_report_window_start";
		public const string KeySaasReportWindowEnd = "saas_report_window_end";

		//Common Test Params
		public const string KeyUrl = "url";
		public const string KeyScript = "script";
		public const string KeyBrowser = "browser";
		public const string KeyRuns = "runs";
		/// <summary>
		/// Settings marked as bool are carried as int, so callers pass 1 for on and 0 for off.
		/// </summary>
		public const string KeyFvonly = "fvonly"; //This actually is bool type but we just convert them to int type
		#region Capture Video
		/// <summary>
		/// This key contains a space and capital letters. It is sent verbatim, so it must not be
		/// normalised to match the other keys.
		/// </summary>
		public const string KeyCaptureVideo = "Capture Video"; //This actually is bool type but we just convert them to int type
		public const string KeyDisableVideo = "disable_video"; //This actually is bool type but we just convert them to int type
		public const string KeyFps = "fps";
		public const string KeyFullSizeVideo = "fullSizeVideo"; //This actually is bool type but we just convert them to int type
		public const string KeyKeepVideo = "keepvideo"; //This actually is bool type but we just convert them to int type
		public const string KeyThumbSize = "thumbsize";
		#endregion
		#region Connectivity
		public const string KeyBwIn = "bwIn";
		public const string KeyBwOut = "bwOut";
		public const string KeyLatency = "latency";
		public const string KeyPlr = "plr";
		public const string KeySharperLimit = "shaperLimit"; //This actually is bool type but we just convert them to int type
		#endregion
		#region Device Emulation
		/// <summary>
		/// This is a browser name, not an option key, and it is never written into the dictionary
		/// by this class.
		/// </summary>
		public const string DeviceEmulationBrowserName = "Chrome";
		public const string KeyMobile = "mobile"; //This actually is bool type but we just convert them to int type
		public const string KeyWidth = "width";
		public const string KeyHeight = "height";
		public const string KeyDpr = "dpr";
		public const string KeyLat = "lat";
		public const string KeyLong = "lng";
		public const string KeyThrottleCpu = "throttle_cpu";
		public const string KeyBypassCpuNormalization = "bypass_cpu_normalization"; //This actually is bool type but we just convert them to int type
		#endregion
		#region Miscellaneous
		public const string KeyAppendUA = "AppendUA";
		public const string KeyBrowserHeight = "browser_height";
		public const string KeyBrowserWidth = "browser_width";
		public const string KeyCustomBrowserUrl = "customBrowserUrl";
		public const string KeyCustomBrowserMd5 = "customBrowserMD5";
		public const string KeyIgnoreSSL = "ignoreSSL";
		public const string KeyKeepUa = "keepua";
		public const string KeyUaModifier = "UAModifier";
		public const string KeyUaString = "uastring";
		#endregion
		#region Advanced / Chrome Specific
		public const string KeyAddCmdLine = "addCmdLine";
		public const string KeyCoverage = "coverage"; //This actually is bool type but we just convert them to int type
		public const string KeyDisableAvif = "disableAVIF";
		public const string KeyDisableJxl = "disableJXL";
		public const string KeyDisableWebp = "disableWEBP";
		public const string KeyDiscardTimeline = "discard_timeline"; //This actually is bool type but we just convert them to int type
		public const string KeyDtSharper = "dtShaper"; //This actually is bool type but we just convert them to int type
		public const string KeyLighthouse = "lighthouse"; //This actually is bool type but we just convert them to int type
		public const string KeyLighthouseConfig = "lighthouseConfig";
		public const string KeyLighthouseScreenshots = "lighthouseScreenshots";
		public const string KeyLighthouseThrottle = "lighthouseThrottle";
		public const string KeyLighthouseTrace = "lighthouseTrace";
		public const string KeyNetlog = "netlog"; //This actually is bool type but we just convert them to int type
		public const string KeyProfiler = "profiler"; //This actually is bool type but we just convert them to int type
		public const string KeyTimeline = "timeline"; //This actually is bool type but we just convert them to int type
		public const string KeyTimelineFps = "timeline_fps";
		public const string KeyTrace = "trace"; //This actually is bool type but we just convert them to int type
		public const string KeyTraceCategories = "traceCategories";
		public const string KeyV8Rcs = "v8rcs"; //This actually is bool type but we just convert them to int type
		#endregion
		#region IE Specific
		public const string KeyBlock = "block";
		public const string KeyBlockDomains = "blockDomains";
		public const string KeyBodies = "bodies"; //This actually is bool type but we just convert them to int type
		public const string KeyCruxApiKey = "crux_api_key";
		public const string KeyCustomMetrics = "customMetrics";
		public const string KeyDebug = "debug"; //This actually is bool type but we just convert them to int type
		public const string KeyHtmlBody = "htmlbody"; //This actually is bool type but we just convert them to int type
		public const string KeyImageQuality = "imageQuality";
		public const string KeyInjectScript = "injectScript";
		public const string KeyMaxRequest = "max_requests";
		public const string KeyNoHeaders = "noheaders"; //This actually is bool type but we just convert them to int type
		public const string KeyNoOpt = "noopt"; //This actually is bool type but we just convert them to int type
		public const string KeyNoScript = "noscript"; //This actually is bool type but we just convert them to int type
		public const string KeyPngScreenShot = "pngScreenShot"; //This actually is bool type but we just convert them to int type
		public const string KeyRenderVideo = "renderVideo"; //This actually is bool type but we just convert them to int type
		public const string KeySecurityInsights = "securityInsights"; //This actually is bool type but we just convert them to int type
		public const string KeyTcpDump = "tcpdump"; //This actually is bool type but we just convert them to int type
		public const string KeyTime = "time"; //This actually is bool type but we just convert them to int type
		public const string KeyTimeout = "timeout";
		public const string KeyType = "type";
		public const string KeyWarmup = "warmup";
		public const string KeyWeb10 = "web10"; //This actually is bool type but we just convert them to int type
		#endregion
		#region Other Custom
		/// <summary>
		/// Like KeyCaptureVideo, this key contains a space and must be kept exactly as written.
		/// </summary>
		public const string KeyTestId = "Test ID";
		public const string KeyJobId = "jobID";
		public const string KeyWorkServer = "work_server";
		#endregion
		/// <summary>
		/// Every constructor call replaces this builder with one over the dictionary passed to it,
		/// so an instance always works on that dictionary rather than on this initial one.
		/// </summary>
		protected JsonSerializationBuilder _builder = new JsonSerializationBuilder(new Dictionary<string, JsonObject>());

		private WebPageTestAgentRunConfigBuilder(IDictionary<string, JsonObject> initialOptions)
		{
			_builder = new JsonSerializationBuilder(initialOptions);
		}

		/// <summary>
		/// This is a property, so every read returns a fresh builder with an empty dictionary. Keep
		/// the result in a variable instead of reading Create twice for the same run.
		/// </summary>
		public static WebPageTestAgentRunConfigBuilder Create => new WebPageTestAgentRunConfigBuilder();
		/// <summary>
		/// Starts from existing options, for example to adjust a stored configuration. Entries
		/// added afterwards use the same keys as any already present.
		/// </summary>
		public static WebPageTestAgentRunConfigBuilder CreateFromDictionary(IDictionary<string, JsonObject> initialOptions)
		{
			return new WebPageTestAgentRunConfigBuilder(initialOptions);
		}
		/// <summary>
		/// Exposes the builder's dictionary directly. BuildAsJsonString serialises this same
		/// dictionary, so anything added through it appears in the output.
		/// </summary>
		public IDictionary<string, JsonObject> Dictionary => _builder.Dictionary;
		private WebPageTestAgentRunConfigBuilder() : this(new Dictionary<string, JsonObject>()) { }
		/// <summary>
		/// Produces UTF-8 bytes without a byte order mark, because Encoding.UTF8.GetBytes never
		/// emits a preamble. This method can be called repeatedly, and each call reflects the
		/// entries added so far.
		/// </summary>
		public byte[] Build()
		{
			return Encoding.UTF8.GetBytes(BuildAsJsonString());
		}

		#region Common Params
		public WebPageTestAgentRunConfigBuilder AddInstantTestId(long testId)
		{
			_builder.AddEntry(KeyInstantTestId,testId,0L);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddSaasTestId(long testId)
		{
			_builder.AddEntry(KeySaasTestId, testId, 0L);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddSaasDeviceTypeId(int deviceTypeId)
		{
			_builder.AddEntry(KeySaasDeviceTypeId, deviceTypeId, 0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddSaasNodeId(int nodeId)
		{
			_builder.AddEntry(KeySaasNodeId, nodeId, 0);
			return this;
		}

		/// <summary>
		/// Both bounds are converted to epoch milliseconds and stored as doubles. Passing DateTime
		/// values of different kinds (local or UTC) to the two parameters can shift one bound
		/// relative to the other.
		/// </summary>
		public WebPageTestAgentRunConfigBuilder AddSaasReportWindow(DateTime reportWindowStart, DateTime reportWindowEnd)
		{
			// Start and end use separate keys. No check is made that the start comes before the
			// end.
			_builder.AddEntry(KeySaasReportWindowStart, DateTimeUtility.GetEpochTimeMilliseconds(reportWindowStart), 0d);
			_builder.AddEntry(KeySaasReportWindowEnd, DateTimeUtility.GetEpochTimeMilliseconds(reportWindowEnd), 0d);
			return this;
		}

		/// <summary>
		/// A run is described either by a page address or by a script under KeyScript. This class
		/// does not enforce that only one of them is set.
		/// </summary>
		public WebPageTestAgentRunConfigBuilder AddUrl(string url)
		{
			_builder.AddEntry(KeyUrl, url,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddScript(string script)
		{
			_builder.AddEntry(KeyScript, script, null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddBrowser(string browser)
		{
			_builder.AddEntry(KeyBrowser,browser,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddRuns(int runs)
		{
			_builder.AddEntry(KeyRuns,runs,0);
			return this;
		}

		/// <summary>
		/// Takes 1 to run the first view only and 0 otherwise, following the int-for-bool
		/// convention.
		/// </summary>
		public WebPageTestAgentRunConfigBuilder AddFvOnly(int fvonly)
		{
			_builder.AddEntry(KeyFvonly,fvonly,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddCaptureVideo(int captureVideo)
		{
			_builder.AddEntry(KeyCaptureVideo,captureVideo,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddDisableVideo(int disableVideo)
		{
			_builder.AddEntry(KeyDisableVideo,disableVideo,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddFps(int fps)
		{
			_builder.AddEntry(KeyFps,fps,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddFullSizeVideo(int fullSizeVideo)
		{
			_builder.AddEntry(KeyFullSizeVideo,fullSizeVideo,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddKeepVideo(int keepvideo)
		{
			_builder.AddEntry(KeyKeepVideo,keepvideo,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddThumbSize(int thumbsize)
		{
			_builder.AddEntry(KeyThumbSize,thumbsize,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddBwIn(int bwIn)
		{
			_builder.AddEntry(KeyBwIn,bwIn,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddBwOut(int bwOut)
		{
			_builder.AddEntry(KeyBwOut,bwOut,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddLatency(int latency)
		{
			_builder.AddEntry(KeyLatency,latency,0);
			return this;
		}

		/// <summary>
		/// Packet loss is stored as a float, so fractional rates such as 0.5 are kept.
		/// </summary>
		public WebPageTestAgentRunConfigBuilder AddPlr(float plr)
		{
			_builder.AddEntry(KeyPlr,plr,0f);
			return this;
		}

		/// <summary>
		/// The agent reads this value under the key "shaperLimit". It is an int flag: 1 for on, 0
		/// for off.
		/// </summary>
		public WebPageTestAgentRunConfigBuilder AddShaperLimit(int shaperLimit)
		{
			_builder.AddEntry(KeySharperLimit,shaperLimit,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddMobile(int mobile)
		{
			_builder.AddEntry(KeyMobile,mobile,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddWidth(int width)
		{
			_builder.AddEntry(KeyWidth,width,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddHeight(int height)
		{
			_builder.AddEntry(KeyHeight,height,0);
			return this;
		}

		/// <summary>
		/// Device pixel ratio is a float so that values such as 2.625 are not truncated.
		/// </summary>
		public WebPageTestAgentRunConfigBuilder AddDpr(float dpr)
		{
			_builder.AddEntry(KeyDpr,dpr,0f);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddLat(float lat)
		{
			_builder.AddEntry(KeyLat,lat,0f);
			return this;
		}

		/// <summary>
		/// The longitude is written under the key "lng", not "long".
		/// </summary>
		public WebPageTestAgentRunConfigBuilder AddLng(float lng)
		{
			_builder.AddEntry(KeyLong,lng,0f);
			return this;
		}

		/// <summary>
		/// CPU throttling is a float multiplier, so values such as 1.5 are allowed.
		/// </summary>
		public WebPageTestAgentRunConfigBuilder AddThrottleCpu(float throttleCpu)
		{
			_builder.AddEntry(KeyThrottleCpu,throttleCpu,0f);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddBypassCpuNormalization(int bypassCpuNormalization)
		{
			_builder.AddEntry(KeyBypassCpuNormalization,bypassCpuNormalization,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddAppendUA(string appendUA)
		{
			_builder.AddEntry(KeyAppendUA,appendUA,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddBrowserHeight(int browserHeight)
		{
			_builder.AddEntry(KeyBrowserHeight,browserHeight,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddBrowserWidth(int browserWidth)
		{
			_builder.AddEntry(KeyBrowserWidth,browserWidth,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddCustomBrowserUrl(string customBrowserUrl)
		{
			_builder.AddEntry(KeyCustomBrowserUrl,customBrowserUrl,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddCustomBrowserMD5(string customBrowserMD5)
		{
			_builder.AddEntry(KeyCustomBrowserMd5,customBrowserMD5,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddIgnoreSSL(int ignoreSSL)
		{
			_builder.AddEntry(KeyIgnoreSSL,ignoreSSL,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddKeepUa(int keepUa)
		{
			_builder.AddEntry(KeyKeepUa,keepUa,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddUAModifier(string UAModifier)
		{
			_builder.AddEntry(KeyUaModifier,UAModifier,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddUaString(string uaString)
		{
			_builder.AddEntry(KeyUaString,uaString,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddCmdLine(string addCmdLine)
		{
			_builder.AddEntry(KeyAddCmdLine,addCmdLine,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddCoverage(int coverage)
		{
			_builder.AddEntry(KeyCoverage,coverage,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddDisableAVIF(int disableAVIF)
		{
			_builder.AddEntry(KeyDisableAvif,disableAVIF,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddDisableJXL(int disableJXL)
		{
			_builder.AddEntry(KeyDisableJxl,disableJXL,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddDisableWEBP(int disableWEBP)
		{
			_builder.AddEntry(KeyDisableWebp,disableWEBP,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddDiscardTimeline(int discardTimeline)
		{
			_builder.AddEntry(KeyDiscardTimeline,discardTimeline,0);
			return this;
		}

		/// <summary>
		/// Written under the key "dtShaper". This is an int flag, the same as the other bool
		/// settings.
		/// </summary>
		public WebPageTestAgentRunConfigBuilder AddDtShaper(int dtShaper)
		{
			_builder.AddEntry(KeyDtSharper,dtShaper,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddLighthouse(int lighthouse)
		{
			_builder.AddEntry(KeyLighthouse,lighthouse,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddLighthouseConfig(string lighthouseConfig)
		{
			_builder.AddEntry(KeyLighthouseConfig,lighthouseConfig,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddLighthouseScreenshots(int lighthouseScreenshots)
		{
			_builder.AddEntry(KeyLighthouseScreenshots,lighthouseScreenshots,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddLighthouseThrottle(int lighthouseThrottle)
		{
			_builder.AddEntry(KeyLighthouseThrottle,lighthouseThrottle,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddLighthouseTrace(int lighthouseTrace)
		{
			_builder.AddEntry(KeyLighthouseTrace, lighthouseTrace,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddNetLog(int netlog)
		{
			_builder.AddEntry(KeyNetlog,netlog,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddProfiler(int profiler)
		{
			_builder.AddEntry(KeyProfiler,profiler,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddTimeline(int timeline)
		{
			_builder.AddEntry(KeyTimeline,timeline,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddTimelineFps(int timeline_fps)
		{
			_builder.AddEntry(KeyTimelineFps,timeline_fps,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddTrace(int trace)
		{
			_builder.AddEntry(KeyTrace,trace,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddTraceCategories(string traceCategories)
		{
			_builder.AddEntry(KeyTraceCategories,traceCategories,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddV8Rcs(int v8rcs)
		{
			_builder.AddEntry(KeyV8Rcs,v8rcs,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddBlock(string block)
		{
			_builder.AddEntry(KeyBlock,block,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddBlockDomains(string blockDomains)
		{
			_builder.AddEntry(KeyBlockDomains,blockDomains,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddBodies(int bodies)
		{
			_builder.AddEntry(KeyBodies,bodies,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddCruxApiKey(string cruxApiKey)
		{
			_builder.AddEntry(KeyCruxApiKey,cruxApiKey,null);
			return this;
		}

		/// <summary>
		/// The cast to the non-generic IDictionary succeeds for Dictionary&lt;string, string&gt;.
		/// An IDictionary&lt;string, string&gt; implementation that does not also implement
		/// IDictionary throws InvalidCastException here.
		/// </summary>
		public WebPageTestAgentRunConfigBuilder AddCustomMetrics(IDictionary<string, string> customMetrics)
		{
			// The metrics are stored as one nested JSON value under "customMetrics", not as
			// separate top-level keys.
			_builder.AddEntry(KeyCustomMetrics,JsonObject.ConvertDictionaryToJson((IDictionary)customMetrics),null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddDebug(int debug)
		{
			_builder.AddEntry(KeyDebug,debug,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddHtmlBody(int htmlbody)
		{
			_builder.AddEntry(KeyHtmlBody,htmlbody,0);
			return this;
		}

		/// <summary>
		/// The method name keeps its lowercase "i" (AddimageQuality), so callers must use that
		/// exact spelling.
		/// </summary>
		public WebPageTestAgentRunConfigBuilder AddimageQuality(int imageQuality)
		{
			_builder.AddEntry(KeyImageQuality,imageQuality,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddInjectScript(string injectScript)
		{
			_builder.AddEntry(KeyInjectScript,injectScript,null);
			return this;
		}

		/// <summary>
		/// The constant is named KeyMaxRequest in the singular, but the key written is
		/// "max_requests".
		/// </summary>
		public WebPageTestAgentRunConfigBuilder AddMaxRequests(int max_requests)
		{
			_builder.AddEntry(KeyMaxRequest,max_requests,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddNoHeaders(int noheaders)
		{
			_builder.AddEntry(KeyNoHeaders,noheaders,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddNoOpt(int noopt)
		{
			_builder.AddEntry(KeyNoOpt,noopt,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddNoScript(int noscript)
		{
			_builder.AddEntry(KeyNoScript,noscript,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddPngScreenShot(int pngScreenShot)
		{
			_builder.AddEntry(KeyPngScreenShot,pngScreenShot,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddRenderVideo(int renderVideo)
		{
			_builder.AddEntry(KeyRenderVideo,renderVideo,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddSecurityInsights(int securityInsights)
		{
			_builder.AddEntry(KeySecurityInsights,securityInsights,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddTcpDump(int tcpdump)
		{
			_builder.AddEntry(KeyTcpDump,tcpdump,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddTime(int time)
		{
			_builder.AddEntry(KeyTime,time,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddTimeout(int timeout)
		{
			_builder.AddEntry(KeyTimeout,timeout,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddType(string type)
		{
			_builder.AddEntry(KeyType,type,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddWarmup(int warmup)
		{
			_builder.AddEntry(KeyWarmup,warmup,0);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddWeb10(int web10)
		{
			_builder.AddEntry(KeyWeb10,web10,0);
			return this;
		}

		/// <summary>
		/// This key contains a space, like KeyCaptureVideo. It is separate from the instant and
		/// SaaS test ids, which are numeric and use their own keys.
		/// </summary>
		public WebPageTestAgentRunConfigBuilder AddTestId(string testId)
		{
			_builder.AddEntry(KeyTestId,testId,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddJobID(string jobID)
		{
			_builder.AddEntry(KeyJobId,jobID,null);
			return this;
		}

		public WebPageTestAgentRunConfigBuilder AddWorkServer(string workServer)
		{
			_builder.AddEntry(KeyWorkServer,workServer,null);
			return this;
		}


		#endregion

		/// <summary>
		/// Serialises the dictionary as it stands at the moment of the call. Build encodes this
		/// string, so both methods always produce the same content.
		/// </summary>
		internal string BuildAsJsonString()
		{
			return new JsonObject(Dictionary).ToString();
		}
	}
}
