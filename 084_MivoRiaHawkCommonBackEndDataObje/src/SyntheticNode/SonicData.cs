/*
 * Holds two keyed collections of analysis output: suggestion lists grouped by suggestion type, and
 * image analysis results grouped by page address. It moves them through JSON, BSON, HTML monitor
 * output, random test data and copies. Both dictionaries start null and are created only by the
 * Add methods, by Read when the matching JSON key is present, or by Randomize, so every reader of
 * them checks for null. The Add methods cap each list at 256 entries and cap new addresses at
 * SyntheticNodeUtility.MaxUrlsPerDomain, silently dropping anything over a cap. Binary Read and
 * Write handle base-class data first and then the JSON form under the short keys SS and IR.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    [Serializable]
    [System.Runtime.Serialization.DataContractAttribute]
    public class SonicData : BaseVersionedData, ICloneable, IEquatable<SonicData>, IRandomize
    {
        /// <summary>
        /// Returned by CurrentVersion and passed to RandomizeUtility.GetVersionParameters as the
        /// current version.
        /// </summary>
        public const byte CurrentVersionValue = 1;

        public const string ClassName = "SonicData";

        public const string RandomizeSonicSuggestionsCountKey = ClassName + ".SonicSuggestionsCount";

        public const string RandomizeSonicSuggestionsDictionaryKeyKey = ClassName + ".SonicSuggestionsDictionaryKey";

        public const string RandomizeImageAnalysisResultCountKey = ClassName + ".ImageAnalysisResultCount";

        public const string RandomizeImangeAnalysisDictionaryKeyKey = ClassName + ".RandomizeImangeAnalysisDictionaryKey";

        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// Short JSON property names written by Write and looked up by Read; renaming either stops
        /// Read from finding data written under the old name.
        /// </summary>
        public const string JsonSonicSuggestionsKey = "SS";

        public const string JsonImageResultsByUrlKey = "IR";

        public const string UnknownValue = "N/A";

        /// <summary>
        /// Per-type cap enforced only by AddSonicSuggestion; Read and Randomize build lists without
        /// checking it.
        /// </summary>
        public const int MaximumNumberOfSuggestionsPerType = 256;

        /// <summary>
        /// Per-address cap enforced only by AddImageAnalysisResults.
        /// </summary>
        public const int MaximumNumberOfImageAnalysisResultsPerUrl = 256;

        /// <summary>
        /// Drawn once for the number of keys and again for the length of each list in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSonicSuggestionsCount = new RandomizeParameter(RandomizeSonicSuggestionsCountKey, 1, 100);

        /// <summary>
        /// Values drawn from this parameter are cast to AvailableSonicSuggestions to form
        /// suggestion keys.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSonicSuggestionsDictionaryKey = new RandomizeParameter(RandomizeSonicSuggestionsDictionaryKeyKey, SonicSuggestion.GetRandomSonicSuggestionList());

        private static readonly RandomizeParameter RandomizeImageAnalysisResultCount = new RandomizeParameter(RandomizeImageAnalysisResultCountKey, 1, 100);

        /// <summary>
        /// Supplies the random string keys used as addresses in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeImangeAnalysisDictionaryKey = new EnglishStringRandomizeParameter(RandomizeImangeAnalysisDictionaryKeyKey, RandomizeStringCase.Mixed, 8, 24);

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);

        /// <summary>
        /// Format used for the nested list HTML in WriteSonicDataMonitorHtml.
        /// </summary>
        private static readonly MonitorFormat Format = MonitorFormat.Report;

        /// <summary>
        /// Null until AddSonicSuggestion, Read or Randomize creates it; the SonicSuggestions
        /// property and GetSonicSuggestions hand out this live instance, so changes made through
        /// them change this object.
        /// </summary>
        private Dictionary<AvailableSonicSuggestions, List<SonicSuggestion>> _sonicSuggestions;

        private Dictionary<string, List<SonicImageAnalysisResult>> _imageResultsByUrl;

        public Dictionary<AvailableSonicSuggestions, List<SonicSuggestion>> SonicSuggestions
        {
            get
            {
                return _sonicSuggestions;
            }
        }

        public Dictionary<string, List<SonicImageAnalysisResult>> ImageResultsByUrl
        {
            get
            {
                return _imageResultsByUrl;
            }
        }

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        public SonicData()
        { }

        /// <summary>
        /// Copies both dictionaries and each list, so adding or removing entries on the copy leaves
        /// the source untouched, but the suggestion and result objects inside are shared by
        /// reference. A null dictionary on the source stays null on the copy.
        /// </summary>
        public SonicData(SonicData other)
        {
            if (other._sonicSuggestions != null)
                _sonicSuggestions = other._sonicSuggestions.ToDictionary(x => x.Key, y => new List<SonicSuggestion>(y.Value));
            if (other._imageResultsByUrl != null)
                _imageResultsByUrl = other._imageResultsByUrl.ToDictionary(x => x.Key, y => new List<SonicImageAnalysisResult>(y.Value));
        }

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// For example null gives N/A and 42 gives 42.
        /// </summary>
        public static string GetNullableIntFieldHtmlValue(int? field)
        {
            return (field == null) ? UnknownValue : field.ToString();
        }

        /// <summary>
        /// A null dictionary writes no key at all, which Read turns back into null, so null and
        /// empty stay distinct across a round trip. Suggestion keys are written as the byte value
        /// of the enum, each list as a JSON array.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            if (_sonicSuggestions != null)
            {
                var sonicSuggestionsTemp = _sonicSuggestions.ToDictionary(x => (byte)x.Key, x => new JsonObject(x.Value.Select(y => y.ToJsonObject()).ToList()));

                writer[JsonSonicSuggestionsKey] = new JsonObject(sonicSuggestionsTemp);
            }

            if (_imageResultsByUrl != null)
            {
                var imageResultsByUrl = _imageResultsByUrl.ToDictionary(x => x.Key, y => new JsonObject(y.Value.Select(z => z.ToJsonObject()).ToList()));

                writer[JsonImageResultsByUrlKey] = new JsonObject(imageResultsByUrl);
            }
        }

        /// <summary>
        /// Both fields are cleared first so that a key missing from the input leaves null rather
        /// than data from an earlier read on the same instance.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            _sonicSuggestions = null;
            _imageResultsByUrl = null;

            ReadSonicSuggestions(reader);
            ReadImageResultsByUrl(reader);
        }

        /// <summary>
        /// Reads base-class fields before the BSON body, mirroring the order in
        /// Write(BinaryWriter); the two must change together.
        /// </summary>
        public override void Read(BinaryReader r)
        {
            base.Read(r);

            JsonObject.ReadBson(this, r, true);
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);

            JsonObject.WriteBson(this, w, true, 4);
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            var sonicSuggestionsCount = RandomizeUtility.RandomInt(parameters, RandomizeSonicSuggestionsCount);
            // Random keys may repeat, and a repeat overwrites the earlier list, so the dictionary
            // can end up with fewer entries than the drawn count.
            _sonicSuggestions = new Dictionary<AvailableSonicSuggestions, List<SonicSuggestion>>(2 * sonicSuggestionsCount - 1);
            for (int i = 0; i < sonicSuggestionsCount; ++i)
            {
                // Each list's length is a fresh draw from the same count parameter used for the
                // number of keys.
                var sonicSuggestionsList = RandomizeList<SonicSuggestion>(parameters, RandomizeSonicSuggestionsCount);
                _sonicSuggestions[(AvailableSonicSuggestions)RandomizeUtility.RandomInt(parameters, RandomizeSonicSuggestionsDictionaryKey)] = sonicSuggestionsList;
            }

            var imageResultsByUrl = RandomizeUtility.RandomInt(parameters, RandomizeImageAnalysisResultCount);
            _imageResultsByUrl = new Dictionary<string, List<SonicImageAnalysisResult>>(2 * imageResultsByUrl - 1);
            for (int i = 0; i < imageResultsByUrl; ++i)
            {
                var imageAnalysisResults = RandomizeList<SonicImageAnalysisResult>(parameters, RandomizeImageAnalysisResultCount);
                // As with suggestions, a repeated random address replaces the earlier list.
                _imageResultsByUrl[RandomizeUtility.RandomString(parameters, RandomizeImangeAnalysisDictionaryKey)] = imageAnalysisResults;
            }
        }

        public object Clone()
        {
            return new SonicData(this);
        }

        /// <summary>
        /// Requires base equality plus equality of both dictionaries as judged by
        /// ObjectUtility.Equals.
        /// </summary>
        public bool Equals(SonicData other)
        {
            return base.Equals(other) &&
                ObjectUtility.Equals(_imageResultsByUrl, other._imageResultsByUrl) &&
                ObjectUtility.Equals(_sonicSuggestions, other._sonicSuggestions);
        }

        /// <summary>
        /// Writes a count row and a nested data row for each dictionary; a null dictionary shows a
        /// count of 0 and an empty data cell.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var w = new HtmlWriter();

            AppendDictionaryOfListsMonitorContent("Sonic-Suggestions", w, _sonicSuggestions);
            AppendDictionaryOfListsMonitorContent("Image-Analysis-Result", w, _imageResultsByUrl);

            return w.ToString();
        }

        /// <summary>
        /// Three cases: with no dictionary, one is created holding a single-item list; with an
        /// unseen type, a new list is started; with a known type, the item is appended only while
        /// the list holds fewer than 256. For example the 257th suggestion of one type is ignored.
        /// </summary>
        public void AddSonicSuggestion(SonicSuggestion sonicSuggestion)
        {
            if (_sonicSuggestions == null)
                _sonicSuggestions = new Dictionary<AvailableSonicSuggestions, List<SonicSuggestion>>
                {
                    { sonicSuggestion.SonicSuggestionType, new List<SonicSuggestion> { sonicSuggestion } }
                };
            else if (!_sonicSuggestions.TryGetValue(sonicSuggestion.SonicSuggestionType, out var sonicSuggestionList))
            {
                sonicSuggestionList = new List<SonicSuggestion> { sonicSuggestion };
                _sonicSuggestions[sonicSuggestion.SonicSuggestionType] = sonicSuggestionList;
            }
            else if (sonicSuggestionList.Count < MaximumNumberOfSuggestionsPerType)
            {
                sonicSuggestionList.Add(sonicSuggestion);
            }

        }

        /// <summary>
        /// Applies AddSonicSuggestion to each item in order, so the per-type cap applies to the
        /// combined lists; a null list argument throws.
        /// </summary>
        public void AddSonicSuggestions(List<SonicSuggestion> sonicSuggestions)
        {
            sonicSuggestions.ForEach(x => AddSonicSuggestion(x));
        }

        /// <summary>
        /// The first address ever added is stored without checking
        /// SyntheticNodeUtility.MaxUrlsPerDomain; later new addresses are stored only while fewer
        /// than that many are held, and a result for a rejected address is dropped. Results for a
        /// known address are appended up to 256.
        /// </summary>
        public void AddImageAnalysisResults(SonicImageAnalysisResult imageResult, string url)
        {

            if (_imageResultsByUrl == null)
                _imageResultsByUrl = new Dictionary<string, List<SonicImageAnalysisResult>> { { url, new List<SonicImageAnalysisResult> { imageResult } } };
            else if (!_imageResultsByUrl.TryGetValue(url, out var imageResults))
            {
                if (_imageResultsByUrl.Count < SyntheticNodeUtility.MaxUrlsPerDomain)
                    _imageResultsByUrl[url] = new List<SonicImageAnalysisResult> { imageResult };
            }
            else if (imageResults.Count < MaximumNumberOfImageAnalysisResultsPerUrl)
            {
                imageResults.Add(imageResult);
            }
        }

        public void AssignFileNames()
        {
            // Maps each candidate name to the highest duplicate number handed out so far, starting
            // at 0 for the first holder.
            var takenFileNames = new Dictionary<string, int>();

            // Each result gets a file name from the last path segment of its own address, with
            // duplicates numbered across all addresses together. Does nothing if no image results
            // have been added yet, and new Uri throws on a relative or malformed result address.
            foreach (var keyValue in _imageResultsByUrl ?? new Dictionary<string, List<SonicImageAnalysisResult>>())
            {
                var imageResults = keyValue.Value;
                foreach (var result in imageResults)
                {
                    var uri = new Uri(result.Url);
                    // Segments ends with the last path piece, for example a.png for an address
                    // ending in /img/a.png; a bare root address yields a single slash.
                    var tempFileName = uri.Segments.LastOrDefault();
                    if (result.IsOriginalImage)
                        tempFileName = $"original_{tempFileName}";
                    // The compression prefix goes outside the original prefix: an original image
                    // with compression level 80 and file a.png becomes 80_original_a.png.
                    if (result.ImageType == PageSpeedImageType.Image && result.CompressionLevel.HasValue)
                        tempFileName = $"{result.CompressionLevel.Value}_{tempFileName}";
                    string fileName;
                    if (!takenFileNames.TryGetValue(tempFileName, out var duplicateIndex))
                    {
                        takenFileNames[tempFileName] = 0;
                        fileName = tempFileName;
                    }
                    else
                    {
                        // The second occurrence of a name gets 1, the third gets 2, and so on.
                        takenFileNames[tempFileName] = duplicateIndex + 1;
                        // Case-sensitive match on the extension: the number goes before it, so a
                        // second a.png becomes a(1).png, while a.webp or A.PNG gets it appended,
                        // as a.webp(1).
                        if (Regex.IsMatch(tempFileName, @"(\.jpg|\.jpeg|\.png)$"))
                        {
                            fileName = Regex.Replace(tempFileName, @"(\.jpg|\.jpeg|\.png)$", m => $"({takenFileNames[tempFileName]}){m.Groups[0]}");
                        }
                        else
                        {
                            fileName = $"{tempFileName}({takenFileNames[tempFileName]})";
                        }

                    }

                    result.FileName = fileName;
                }
            }
        }

        /// <summary>
        /// Returns the live list, or null when there is no dictionary or no entry for the type.
        /// </summary>
        public List<SonicSuggestion> TryGetSonicSuggestionsByType(AvailableSonicSuggestions sonicSuggestionType)
        {
            return _sonicSuggestions != null && _sonicSuggestions.TryGetValue(sonicSuggestionType, out var sonicSuggestions) ? sonicSuggestions : null;
        }

        public Dictionary<AvailableSonicSuggestions, List<SonicSuggestion>> GetSonicSuggestions()
        {
            return _sonicSuggestions;
        }

        private void AppendDictionaryOfListsMonitorContent<K, T>(string title, HtmlWriter w, Dictionary<K, List<T>> dictionaryOfLists)
            where T : class, IMonitorHeaderContentFooter
        {
            // A null dictionary counts as 0, which also makes WriteSonicDataMonitorHtml skip the
            // table.
            var dictionaryCount = dictionaryOfLists?.Count ?? 0;

            w.TableKeyValueRecord($"{title} Count", dictionaryCount);

            var dataText = WriteSonicDataMonitorHtml(dictionaryOfLists, dictionaryCount);

            w.TableKeyValueRecord("Data", dataText);
        }

        private static string WriteSonicDataMonitorHtml<K, T>(Dictionary<K, List<T>> dictionaryOfLists, int dictionaryCount)
            where T : class, IMonitorHeaderContentFooter
        {
            var w = new HtmlWriter();

            // With nothing to show, returns an empty string rather than an empty table.
            if (dictionaryCount > 0)
            {
                w.Table();

                foreach (var kvp in dictionaryOfLists)
                {
                    // Each key becomes a row whose value is its list rendered through
                    // MonitorQuerySingleton in the static Report format.
                    w.TableKeyValueRecord(kvp.Key.ToString(), MonitorQuerySingleton.GetMonitorHeaderContentFooter<T>(Format, kvp.Value, -1));
                }

                w.TableEnd();
            }

            return w.ToString();
        }

        private void ReadSonicSuggestions(IDictionary<string, JsonObject> reader)
        {
            if (reader.TryGetValue(JsonSonicSuggestionsKey, out JsonObject container))
            {
                var result = container.ByteDictionaryObject;
                // When ByteDictionaryObject is null the field stays null; entries whose value has
                // no array are skipped, so the dictionary can hold fewer keys than the JSON.
                if (result != null)
                {
                    _sonicSuggestions = new Dictionary<AvailableSonicSuggestions, List<SonicSuggestion>>(2 * result.Count + 1);
                    foreach (var kvp in result)
                    {
                        var suggestions = kvp.Value.ArrayObject;
                        if (suggestions != null)
                            _sonicSuggestions[(AvailableSonicSuggestions)kvp.Key] = suggestions.Select(x => new SonicSuggestion().FromJsonObject(x)).ToList();
                    }
                }
            }
        }

        private void ReadImageResultsByUrl(IDictionary<string, JsonObject> reader)
        {
            if (reader.TryGetValue(JsonImageResultsByUrlKey, out JsonObject container))
            {
                // Same pattern for addresses: a null DictionaryObject leaves the field null and
                // entries without an array are skipped.
                var result = container.DictionaryObject;
                if (result != null)
                {
                    _imageResultsByUrl = new Dictionary<string, List<SonicImageAnalysisResult>>(result.Count);
                    foreach (var kvp in result)
                    {
                        var results = kvp.Value.ArrayObject;
                        if (results != null)
                            _imageResultsByUrl[kvp.Key] = results.Select(x => new SonicImageAnalysisResult().FromJsonObject(x)).ToList();
                    }
                }
            }
        }

        /// <summary>
        /// Starts from null and lets RandomizeUtility.RandomizeList fill the list by reference,
        /// with its length drawn from randomCount on every call.
        /// </summary>
        private static List<T> RandomizeList<T>(IDictionary<string, RandomizeParameter> parameters, RandomizeParameter randomCount)
            where T : class, IRandomize, new()
        {
            List<T> list = null;
            RandomizeUtility.RandomizeList(ref list, parameters, RandomizeUtility.RandomInt(parameters, randomCount), true);
            return list;

        }
    }
}
