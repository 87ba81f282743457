using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederRouterHostJob : DictionaryFeederJob<int, FeederRouterHost>
    {
        public const string ClassName = nameof(FeederRouterHostJob);
        private const string FeederFileName = "feeder_router_host.dat.gz";
        private const string MostRecentDownloadedFileNameJsonFormat = "feeder_router_host_{0}.json.gz";
        private const string MostRecentDownloadedFileNameMessagePackFormat = "feeder_router_host_{0}.msgpack.gz";
        private const string MostRecentDownloadedFileNameProtoBufFormat = "feeder_router_host_{0}.protobuf.gz";
        private const string MostRecentDownloadedFileNameJsonSearch = "feeder_router_host_?????????????????.json.gz";
        private const string MostRecentDownloadedFileNameMessagePackSearch = "feeder_router_host_?????????????????.msgpack.gz";
        private const string MostRecentDownloadedFileNameProtoBufSearch = "feeder_router_host_?????????????????.protobuf.gz";
        private const string MonitorParameterHost = "host";

        private static FeederRouterHostJob _instance;

        private readonly bool _isSyntheticNode;
        private byte[] _mostRecentDownloadedFileDataJson;
        private byte[] _mostRecentDownloadedFileDataMessagePack;
        private byte[] _mostRecentDownloadedFileDataProtoBuf;
        private DateTime _maxChangeDatePrevUtc;
        private FeederCountryJob _feederCountryJob;
        private FeederCountryStateJob _feederCountryStateJob;
        private FeederCountryStateCityJob _feederCountryStateCityJob;
        private FeederRouterHostContainer _routerHostContainer;
        private FeederMachineJob _feederMachineJob;
        private WinHttp _winHttp;

        public static FeederRouterHostJob Instance => _instance;

        public override string MonitorName => "router-host";

        public override string MonitorDescription
        {
            get
            {
                var description = UseConnection ? string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
                        " via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name " +
                        "via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter " +
                        "'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", nameof(AvailableObjectType.RouterHost)) : 
                    !_isSyntheticNode ? string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information "+
                        " via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression " +
                        "parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results " +
                        "in another format besides HTML, such as: json, csv, binary, binarygzip", nameof(AvailableObjectType.RouterHost)) + "\r\n" +
                        "If you use the parameter 'host', you can query for data by either IP address, host-pattern segment or host segment." : 
                    "Displays the 'FeederRouterHostContainer' data, comprised of 'RouterHost' and 'RouterHostPattern' data.\r\n" +
                        "Use the parameter 'host' to query for data by either an IP address, host-pattern segment or host segment.";

                return description;
            }
        }

        protected FeederRouterHostJob(bool useConnection, bool useConnectionWithDictionary, bool isSyntheticNode) : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;

            if (useConnection)
            {
                RunFrequencySec = 86400;
            }

            _isSyntheticNode = isSyntheticNode; if (_isSyntheticNode) _winHttp = new WinHttp();
        }

        public static FeederRouterHostJob Init(bool useConnection)
        {
            return Init(useConnection, false, false);
        }

        public static FeederRouterHostJob Init(bool useConnection, bool useConnectionWithDictionary, bool isSyntheticNode)
        {
            lock (_lockRouterHost)
            {
                if (_instance is null)
                {
                    _instance = new FeederRouterHostJob(useConnection, useConnectionWithDictionary, isSyntheticNode);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        public static string GetMostRecentDownloadedFileNameJson(DateTime date)
        {
            return GetMostRecentDownloadedFile(date, MostRecentDownloadedFileNameJsonFormat);
        }

        public static string GetMostRecentDownloadedFileNameMessagePack(DateTime date)
        {
            return GetMostRecentDownloadedFile(date, MostRecentDownloadedFileNameMessagePackFormat);
        }

        public static string GetMostRecentDownloadedFileNameProtoBuf(DateTime date)
        {
            return GetMostRecentDownloadedFile(date, MostRecentDownloadedFileNameProtoBufFormat);
        }

        public static string GetMostRecentDownloadedFile(DateTime date, string fileNameFormat)
        {
            return FileUtility.ConcatenateDirectoryAndFile(FileUtility.DirectoryInput, string.Format(CultureInfo.InvariantCulture, fileNameFormat, DateTimeUtility.GetString(date, DateTimeUtility.Format.DateYMDHMS)));
        }

        public override bool DoWork()
        {
            bool isSuccess;

            if (!_isSyntheticNode)
                isSuccess = base.DoWork();
            else
                isSuccess = DownloadLatest();

            return isSuccess;
        }

        protected override void Initialize()
        {
            _feederMachineJob = FeederMachineJob.Instance;

            if (UseConnection)
            {
                _feederCountryJob = FeederCountryJob.Instance;

                if (_feederCountryJob is null)
                    throw new SingletonNotInitializedException(nameof(FeederCountryJob));

                _feederCountryStateJob = FeederCountryStateJob.Instance;

                if (_feederCountryStateJob is null)
                    throw new SingletonNotInitializedException(nameof(FeederCountryStateJob));

                _feederCountryStateCityJob = FeederCountryStateCityJob.Instance;

                if (_feederCountryStateCityJob is null)
                    throw new SingletonNotInitializedException(nameof(FeederCountryStateCityJob));
            }

            base.Initialize();

            if (_isSyntheticNode)
            {
                RunFrequencySec = 5 * 60;
                ReadMostRecentDownloadFile(false);
            }
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(3);
        }

        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            if (_feederCountryJob.CountDictionary == 0 || _feederCountryStateJob.CountDictionary == 0 || _feederCountryStateCityJob.CountDictionary == 0)
            {
                // if foreign-key feeders are not available
                if (!IsFirstFeedComplete)
                    RunFrequencySec = 30;
            }
            else if (!DoesRunFrequencySecMatchPrevious)
            {
                RunFrequencySec = RunFrequencySecPrevious;
            }

            var isSuccess = base.DoWorkWriting();

            if (isSuccess)
            {
                FeederRouterHostContainer containerNew = CreateCurrentRouterHostContainer(MaxChangeDateUtc);

                lock (_lockRouterHost)
                {
                    _routerHostContainer = containerNew;
                }

                _feederMachineJob?.SendFileToServers(this.DirectoryOutputFileName, this.FileName, FeederMachineJob.SendToMachineFlags.ScheduleServers);
            }

            return isSuccess;
        }

        protected override void DoWorkWritingQuery()
        {
            var timer = new LoggerTimer(Log, null);
            FeederRouterHost feederRouterHost;
            FeederCountry feederCountry;
            FeederCountryState feederStateNew;
            FeederCountryStateCity feederCityNew;
            var context = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var records = context.RouterHost;
            IQueryable<RouterHost> recordsPartial;
            var isQueryAll = IsTimeToDoFullFeed() || !IsFirstFeedComplete;
            var maxChangeValueNewUtc = DateTime.MinValue;
            string state;
            byte countryId;
            short? stateId;
            int? cityId;

            if (!isQueryAll && !MaxChangeDateUtc.Equals(DateTime.MinValue))
            {
                recordsPartial = records.Where(c => c.ChangeDate > MaxChangeDateUtc);
                isQueryAll = 0 < recordsPartial.Count();
            }

            if (isQueryAll)
            {
                recordsPartial = records.Where(c => c.StatusTypeId == (byte)AvailableStatusType.Valid);

                foreach (var record in recordsPartial)
                {
                    if (record.ChangeDate > maxChangeValueNewUtc)
                        maxChangeValueNewUtc = record.ChangeDate;

                    feederCountry = _feederCountryJob.Find(record.CountryAbbreviation);

                    if (feederCountry is null)
                        continue;
                    if (feederCountry.Id <= 0 || byte.MaxValue < feederCountry.Id)
                        continue;
                    countryId = (byte)feederCountry.Id;
                    stateId = null;
                    cityId = null;
                    state = record.StateAbbreviation;

                    if (!string.IsNullOrEmpty(state))
                    {
                        feederStateNew = _feederCountryStateJob.Find(countryId, state);

                        if (feederStateNew is null)
                            continue;
                        if (short.MaxValue < feederStateNew.Id)
                            continue;
                        stateId = (short)feederStateNew.Id;
                    }

                    feederCityNew = _feederCountryStateCityJob.Find((short)countryId, stateId ?? 0, record.City, true);

                    if (feederCityNew is null)
                        continue;
                    cityId = feederCityNew.Id;
                    feederRouterHost = new FeederRouterHost(record, countryId, stateId, cityId);
                    Add(feederRouterHost);
                }

                MaxChangeDateUtc = maxChangeValueNewUtc;
                timer.Counter = CountList;
            }

            timer.Stop();
        }

        public override void SetDictionaryForUnitTest(Dictionary<int, FeederRouterHost> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            FeederRouterHostContainer containerNew = CreateCurrentRouterHostContainer(MaxChangeDateUtc);

            lock (_lockRouterHost)
            {
                _routerHostContainer = containerNew;
            }

            DoWorkReadingHelper(false);
        }

        public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            var sb = new HtmlWriter();
            var format = MonitorFormat.html;
            string host = null;
            FeederRouterHost hostData = null;
            FeederRouterHostContainer hostContainer;

            lock (_lockRouterHost)
            {
                hostContainer = _routerHostContainer;
            }

            if (!(parameters is null) && !(hostContainer is null) && parameters.TryGetValue(MonitorParameterHost, out host))
            {
                if (IPAddress.TryParse(host, out IPAddress addr))
                    hostData = hostContainer.LookupViaIPAddress(addr);
                else
                {
                    hostData = hostContainer.LookupViaHost(host);

                    if (hostData is null)
                        hostData = hostContainer.LookupViaHostMatch(host);
                }
            }

            sb.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, $"{(hostData is null ? MonitorName : MonitorQuerySingleton.GetMonitorAnchor(this))}" +
                                                                   $"{(hostData is null ? string.Empty : string.Format(CultureInfo.InvariantCulture, ":host={0}", host))}"));

            var isStateValid = _isSyntheticNode || !string.IsNullOrEmpty(host);

            if (hostData is not null)
            {
                sb.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter<FeederRouterHost>(format, hostData));
            }
            else if (hostContainer is not null & isStateValid)
            {
                sb.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter<FeederRouterHostContainer>(format, hostContainer));
            }
            else if (isStateValid)
            {
                sb.Append("No router-host-container data.");
            }
            else
            {
                return base.GetMonitorResults(parameters, responseContext);
            }

            sb.BodyEndHtmlEnd();
            return sb.ToString();
        }

        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }

        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            return MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterHost, "Host", MonitorParameter.DataType.String);
        }

        protected override bool DoWorkReading()
        {
            bool isSuccess = base.DoWorkReading();

            // ReSharper disable once InvertIf
            if (isSuccess)
                DoWorkReadingHelper(true);

            return isSuccess;
        }

        public byte[] GetLatestDownloadData(DateTime maxChangeDateUtc, ScheduleServerUtility.ResponseFormatType responseFormatType)
        {
            byte[] responseData = null;

            // ReSharper disable once InvertIf
            if (maxChangeDateUtc != _maxChangeDatePrevUtc)
            {
                lock (_lockRouterHost)
                {
                    switch (responseFormatType)
                    {
                        case ScheduleServerUtility.ResponseFormatType.Bson:
                            responseData = _mostRecentDownloadedFileDataMessagePack;
                            break;
                        case ScheduleServerUtility.ResponseFormatType.ProtoBuf:
                            responseData = _mostRecentDownloadedFileDataProtoBuf;
                            break;
                        default:
                            responseData = _mostRecentDownloadedFileDataJson;
                            break;
                    }
                }
            }

            return responseData;
        }

        public FeederRouterHost Find(string host, IPAddress addr)
        {
            lock (_lockRouterHost)
            {
                return _routerHostContainer?.Lookup(host, addr);
            }
        }

        public FeederRouterHostContainer CreateCurrentRouterHostContainer(DateTime maxChangeDateUtc)
        {
            var container = new FeederRouterHostContainer { MaxChangeDate = maxChangeDateUtc };

            container.UpdateRouterHostPatterns();

            lock (_lockDictionary)
            {
                container.UpdateRouterHosts(_dictionary);
            }

            return container;
        }

        private bool DownloadLatest()
        {
            var timer = new LoggerTimer(Log, null);
            var url = SyntheticNodeUtility.ScheduleServerUrl;
            var urlFeeder = SyntheticNodeUtility.ConvertScheduleServerUrlToSyntheticNodeFeederUrl(url, AvailableObjectType.RouterHost, _maxChangeDatePrevUtc);
            string headers;

            if (_isSyntheticNode)
                headers = HttpHeaderUtility.CreateSimpleEncryptedHeadersMachineAndMACAddressIdentifiers(string.Empty);
            else
                headers = HttpHeaderUtility.CreateSimpleEncryptedHeaderMachineIdentifier(DateTimeUtility.Format.DateYMDHMSMcsUtc, null);

            bool isSuccess = _winHttp.Run(urlFeeder, headers);

            if (isSuccess)
            {
                UpdateMostRecentDownloadData(_winHttp.ResponseDataDecompressed, false, true);
            }
            else
            {
                timer.Suffix = string.Format(CultureInfo.InvariantCulture, "error={0}, method={1}", _winHttp.ErrorCode, _winHttp.LastErrorMethod);
            }

            timer.Stop();
            return isSuccess;
        }

        private void ClearOldDownloadFiles(string mostRecentFile, string searchFormat)
        {
            var timer = new LoggerTimer(Log, null);
            var di = new DirectoryInfo(FileUtility.DirectoryInput);

            if (di.Exists)
            {
                var fileInfos = di.GetFiles(searchFormat);
                var count = fileInfos.Length;

                if (1 < count)
                {
                    string fileName;

                    for (var i = 0; i < count; i++)
                    {
                        fileName = fileInfos[i].FullName;

                        if (!fileName.Equals(mostRecentFile, StringComparison.OrdinalIgnoreCase))
                        {
                            FileUtility.DeleteSafe(fileName);
                            timer.Counter++;
                        }
                    }
                }
            }

            if (0 < timer.Counter)
                timer.Stop();
        }

        private void ReadMostRecentDownloadFile(bool isBrowser)
        {
            var timer = new LoggerTimer(Log, null);
            var directoryInput = FileUtility.DirectoryInput;

            if (isBrowser)
                directoryInput = directoryInput.Replace("application", "service");

            var di = new DirectoryInfo(directoryInput);

            // ReSharper disable once InvertIf
            if (di.Exists)
            {
                var fileInfos = di.GetFiles(MostRecentDownloadedFileNameJsonSearch);
                var count = fileInfos.Length;

                if (0 < count)
                {
                    var fileInfoRecent = fileInfos[count - 1];
                    var dataNew = File.ReadAllBytes(fileInfoRecent.FullName);

                    UpdateMostRecentDownloadData(dataNew, true, false);
                    timer.Counter = dataNew.Length;
                }
            }

            if (0 < timer.Counter)
                timer.Stop();
        }

        private void UpdateMostRecentDownloadData(byte[] downloadData, bool isCompressed, bool updateToDisk)
        {
            if (downloadData is null || downloadData.Length <= 1)
                return;

#if !DEBUG
            try
#endif
            {
                var logger = Log;
                var timer = new LoggerTimer(logger, null);
                var dataDecompressed = downloadData;

                if (isCompressed)
                    dataDecompressed = CompressionUtility.Decompress(downloadData);

                var content = System.Text.Encoding.UTF8.GetString(dataDecompressed);
                var joRead = new JsonObject();

                joRead.Parse(content);
                var containerNew = new FeederRouterHostContainer();

                containerNew.Read(joRead);
                _maxChangeDatePrevUtc = containerNew.MaxChangeDate;

                lock (_lockRouterHost)
                {
                    _routerHostContainer = containerNew;
                }

                timer.Counter = containerNew.CountRouterHosts;

                if (updateToDisk)
                {
                    try
                    {
                        var fileNameJson = GetMostRecentDownloadedFileNameJson(_maxChangeDatePrevUtc);
                        var fileInfoNew = new FileInfo(fileNameJson);

                        if (!Directory.Exists(fileInfoNew.DirectoryName))
                            Directory.CreateDirectory(fileInfoNew.DirectoryName);

                        File.WriteAllBytes(fileNameJson, isCompressed ? downloadData : CompressionUtility.Compress(dataDecompressed));
                        fileInfoNew.Refresh();
                        timer.Suffix = $"new-file={fileNameJson}";
                        ClearOldDownloadFiles(fileNameJson, MostRecentDownloadedFileNameJsonSearch);
                        AddCachedMetric(new FeederMetric(timer.UtcStartTime, true, timer.Counter, timer.Span, fileInfoNew));
                    }
                    catch (Exception be)
                    {
                        logger?.Exception(be);
                    }
                }

                timer.Stop();
            }
#if !DEBUG
            catch
            {
                // ignored
            }
#endif
        }

        private void DoWorkReadingHelper(bool writeToDisk)
        {
            var logger = Log;
            var timer = new LoggerTimer(logger, null);
            DateTime changeDate;
            var maxChangeDateUtc = DateTime.MinValue;
            FeederRouterHost feederHost;
            FeederRouterHostContainer routerHostContainerNew;

            lock (_lockDictionary)
            {
                if (!(_dictionary is null))
                {
                    foreach (KeyValuePair<int, FeederRouterHost> kvp in _dictionary)
                    {
                        feederHost = kvp.Value;
                        changeDate = feederHost.ChangeDate;

                        if (changeDate > maxChangeDateUtc)
                            maxChangeDateUtc = changeDate;
                    }
                }
            }

            if (!maxChangeDateUtc.Equals(DateTime.MinValue))
            {
                _maxChangeDatePrevUtc = maxChangeDateUtc;
                var fileNameJson = GetMostRecentDownloadedFileNameJson(maxChangeDateUtc);
                var fileNameMessagePack = GetMostRecentDownloadedFileNameMessagePack(maxChangeDateUtc);
                var fileNameProtoBuf = GetMostRecentDownloadedFileNameProtoBuf(maxChangeDateUtc);

                try
                {
                    if (!File.Exists(fileNameJson) || !File.Exists(fileNameMessagePack) || !File.Exists(fileNameProtoBuf))
                    {
                        // Use the latest database info
                        routerHostContainerNew = CreateCurrentRouterHostContainer(maxChangeDateUtc);

                        routerHostContainerNew.Write(out var joWrite);

                        var content = joWrite.ToString();
                        var dataJsonNew = CompressionUtility.Compress(System.Text.Encoding.UTF8.GetBytes(content));
                        var chContainerBson = new MivoRia.Hawk.Common.BackEndDataObjects.DataContract.Feeder.FeederRouterHostContainerDataContract(routerHostContainerNew);

                        joWrite = JsonObject.ToJsonByteDictionary(chContainerBson);

                        var dataMessagePackNew = CompressionUtility.Compress(joWrite.ToByteArray(true));
                        var dataProtoBufNew = CompressionUtility.Compress(ProtoBufSerializer.SerializeToByteArray(chContainerBson));

                        if (writeToDisk)
                        {
                            File.WriteAllBytes(fileNameJson, dataJsonNew);
                            File.WriteAllBytes(fileNameMessagePack, dataMessagePackNew);
                            File.WriteAllBytes(fileNameProtoBuf, dataProtoBufNew);
                        }

                        lock (_lockRouterHost)
                        {
                            _mostRecentDownloadedFileDataJson = dataJsonNew;
                            _mostRecentDownloadedFileDataMessagePack = dataMessagePackNew;
                            _mostRecentDownloadedFileDataProtoBuf = dataProtoBufNew;
                            _routerHostContainer = routerHostContainerNew;
                        }

                        if (writeToDisk)
                        {
                            ClearOldDownloadFiles(fileNameJson, MostRecentDownloadedFileNameJsonSearch);
                            ClearOldDownloadFiles(fileNameMessagePack, MostRecentDownloadedFileNameMessagePackSearch);
                            ClearOldDownloadFiles(fileNameProtoBuf, MostRecentDownloadedFileNameProtoBufSearch);
                        }
                    }
                    else
                    {
                        var use = false;

                        lock (_lockRouterHost)
                        {
                            _mostRecentDownloadedFileDataJson = File.ReadAllBytes(fileNameJson);
                            _mostRecentDownloadedFileDataMessagePack = File.ReadAllBytes(fileNameMessagePack);
                            _mostRecentDownloadedFileDataProtoBuf = File.ReadAllBytes(fileNameProtoBuf);
                            use = _routerHostContainer is null;
                        }

                        if (use)
                        {
                            // Use the latest download information from cache
                            routerHostContainerNew = CreateCurrentRouterHostContainer(maxChangeDateUtc);

                            lock (_lockRouterHost)
                            {
                                _routerHostContainer = routerHostContainerNew;
                            }
                        }
                    }

                    timer.Counter = _mostRecentDownloadedFileDataJson.Length + _mostRecentDownloadedFileDataMessagePack.Length + _mostRecentDownloadedFileDataProtoBuf.Length;
                    timer.Stop();
                }
                catch (Exception be)
                {
                    logger?.Exception(be);
                }
            }
        }

        private static readonly object _lockRouterHost = new ();
    }
}
