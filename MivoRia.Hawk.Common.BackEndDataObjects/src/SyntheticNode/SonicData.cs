/*
 * Holds the results for a synthetic node in two dictionaries of lists: suggestions grouped by
 * AvailableSonicSuggestions type, and image analysis results grouped by a URL string. Each
 * dictionary stays null until the Add methods, Read, Randomize or the copy constructor create it,
 * so every reader of the fields must handle null. Write stores both under the short JSON keys and
 * Read rebuilds them from the same keys, while the binary Read and Write put the base class fields
 * first and then pass this object to JsonObject's BSON reader or writer. The Add methods limit how
 * many entries each list and the URL dictionary may hold. AssignFileNames then gives each image
 * result a unique file name, and GetMonitorContent renders both groups as HTML tables.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [DataContract]
    public class SonicData : BaseVersionedData, ICloneable, IEquatable<SonicData>, IRandomize
    {
        /// <summary>
        /// Feeds CurrentVersion and GetVersionParameters, so a change here moves both together.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "SonicData";

        /// <summary>
        /// Range 1 to 100, used twice in Randomize: once for how many dictionary keys to draw and
        /// again, drawn separately, for the length of each list.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSonicSuggestionsCount =
            new RandomizeParameter("SonicData.SonicSuggestionsCount", 1, 100);

        public const string RandomizeSonicSuggestionsCountKey = "SonicData.SonicSuggestionsCount";

        /// <summary>
        /// The int drawn from this parameter is cast straight to AvailableSonicSuggestions in
        /// Randomize, so its values must be valid suggestion type numbers.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSonicSuggestionsDictionaryKey =
            new RandomizeParameter("SonicData.SonicSuggestionsDictionaryKey",
                SonicSuggestion.GetRandomSonicSuggestionList());

        public const string RandomizeSonicSuggestionsDictionaryKeyKey = "SonicData.SonicSuggestionsDictionaryKey";

        private static readonly RandomizeParameter RandomizeImageAnalysisResultCount =
            new RandomizeParameter("SonicData.ImageAnalysisResultCount", 1, 100);

        public const string RandomizeImageAnalysisResultCountKey = "SonicData.ImageAnalysisResultCount";

        /// <summary>
        /// Produces random key strings of 8 to 24 characters, in upper or lower case, which stand
        /// in for URLs in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeImangeAnalysisDictionaryKey =
            new EnglishStringRandomizeParameter("SonicData.RandomizeImangeAnalysisDictionaryKey",
                RandomizeStringCase.UpperOrLowerCase, 8, 24);

        public const string RandomizeImangeAnalysisDictionaryKeyKey =
            "SonicData.RandomizeImangeAnalysisDictionaryKey";

        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter("SonicData.Version", 1);

        public const string RandomizeVersionKey = "SonicData.Version";

        /// <summary>
        /// Nested lists are always rendered with this format, whatever format GetMonitorContent
        /// receives.
        /// </summary>
        private static readonly MonitorFormat Format = MonitorFormat.Html;
        /// <summary>
        /// Write and Read must use the same keys, or serialized data reads back as null
        /// dictionaries.
        /// </summary>
        public const string JsonSonicSuggestionsKey = "SS";
        public const string JsonImageResultsByUrlKey = "IR";

        public const string UnknownValue = "N/A";
        /// <summary>
        /// Once a type's list holds 256 entries, further suggestions of that type are dropped
        /// without notice.
        /// </summary>
        public const int MaximumNumberOfSuggestionsPerType = 256;
        public const int MaximumNumberOfImageAnalysisResultsPerUrl = 256;

        /// <summary>
        /// Null until first filled; an empty dictionary and null are different states, and Write
        /// omits only the null one.
        /// </summary>
        private Dictionary<AvailableSonicSuggestions, List<SonicSuggestion>> _sonicSuggestions;
        private Dictionary<string, List<SonicImageAnalysisResult>> _imageResultsByUrl;

        /// <summary>
        /// Returns the live dictionary rather than a copy, so callers who change it change this
        /// object.
        /// </summary>
        public Dictionary<AvailableSonicSuggestions, List<SonicSuggestion>> SonicSuggestions => _sonicSuggestions;

        public Dictionary<string, List<SonicImageAnalysisResult>> ImageResultsByUrl => _imageResultsByUrl;

        public override byte CurrentVersion => CurrentVersionValue;

        public SonicData()
        {
        }

        /// <summary>
        /// The dictionaries and lists are new, but the elements are the same SonicSuggestion and
        /// SonicImageAnalysisResult references, so changing an element is seen through both
        /// objects. A null source dictionary stays null here.
        /// </summary>
        public SonicData(SonicData other)
        {
            if (other._sonicSuggestions != null)
            {
                _sonicSuggestions = other._sonicSuggestions.ToDictionary(x => x.Key,
                        y => new List<SonicSuggestion>(y.Value))
                    ;
            }

            if (other._imageResultsByUrl != null)
            {
                _imageResultsByUrl = other._imageResultsByUrl.ToDictionary(x => x.Key,
                        y => new List<SonicImageAnalysisResult>(y.Value))
                    ;
            }
        }

        /// <summary>
        /// Defers to RandomizeUtility, passing this class's current version and its version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// For example, 42 gives "42" and null gives "N/A".
        /// </summary>
        public static string GetNullableIntFieldHtmlValue(int? field)
        {
            return field.HasValue ? field.ToString() : UnknownValue;
        }

        #region BaseVersionedData

        /// <summary>
        /// Each enum key is cast to byte and each list becomes a JSON array of the elements'
        /// ToJsonObject results. For example, type 3 holding [a, b] becomes "SS": {3: [a, b]}. A
        /// null dictionary writes no key, so Read restores it as null.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            if (_sonicSuggestions != null)
            {
                var sonicSuggestions =
                    _sonicSuggestions.ToDictionary(x => (byte)x.Key,
                        x => new JsonObject(x.Value.Select(y => y.ToJsonObject()).ToList()));

                writer[JsonSonicSuggestionsKey] = new JsonObject(sonicSuggestions);
            }

            if (_imageResultsByUrl != null)
            {
                var imageResultsByUrl =
                    _imageResultsByUrl.ToDictionary(
                        x => x.Key,
                        x => new JsonObject(x.Value.Select(y => y.ToJsonObject()).ToList()));

                writer[JsonImageResultsByUrlKey] = new JsonObject(imageResultsByUrl);
            }
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // Both fields are cleared first, so a key missing from the reader yields null instead
            // of keeping the old data.
            _sonicSuggestions = null;
            _imageResultsByUrl = null;

            ReadSonicSuggestions(reader);
            ReadImageResultsByUrl(reader);
        }

        public override void Read(BinaryReader r)
        {
            // The base fields are read before the BSON body, the same order in which Write puts
            // them.
            base.Read(r);
            JsonObject.ReadBson(this, r, true);
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);
            JsonObject.WriteBson(this, w, true, 4);
        }
        #endregion

        #region IRandomize

        /// <summary>
        /// Draws the version, then N keys from 1 to 100, giving each key its own random list. Keys
        /// that repeat overwrite earlier ones, so the dictionary may end up with fewer than N
        /// entries.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            var sonicQuestionsCount = RandomizeUtility.RandomInt(parameters, RandomizeSonicSuggestionsCount);
            _sonicSuggestions = new Dictionary<AvailableSonicSuggestions, List<SonicSuggestion>>(2 * sonicQuestionsCount - 1);
            for (int i = 0; i < sonicQuestionsCount; ++i)
            {
                var tempSonicSuggestions = RandomizeList<SonicSuggestion>(parameters,
                    RandomizeSonicSuggestionsCount);

                _sonicSuggestions[(AvailableSonicSuggestions)RandomizeUtility.RandomInt(
                    parameters, RandomizeSonicSuggestionsDictionaryKey)] = tempSonicSuggestions;
            }

            // The URL dictionary follows the same pattern, with random strings as keys; a repeated
            // string replaces the earlier list.
            var internalPageCount = RandomizeUtility.RandomInt(parameters, RandomizeImageAnalysisResultCount);

            _imageResultsByUrl =
                new Dictionary<string, List<SonicImageAnalysisResult>>(2 * internalPageCount - 1);

            for (int i = 0; i < internalPageCount;i++)
            {
                var tempImageResults = RandomizeList<SonicImageAnalysisResult>(parameters,
                    RandomizeImageAnalysisResultCount);

                _imageResultsByUrl[
                        RandomizeUtility.RandomString(parameters, RandomizeImangeAnalysisDictionaryKey)] =
                    tempImageResults;
            }


        }

        #endregion

        #region ICloneable

        /// <summary>
        /// Goes through the copy constructor, so the new object has its own dictionaries and lists
        /// but shares their elements.
        /// </summary>
        public Object Clone()
        {
            return new SonicData(this);
        }

        #endregion

        #region IEquatable

        /// <summary>
        /// The base comparison runs first, then the image results, then the suggestions;
        /// ObjectUtility compares the dictionaries of lists.
        /// </summary>
        public bool Equals(SonicData other)
        {
            return base.Equals(other) &&
                   ObjectUtility.Equals<string, SonicImageAnalysisResult>(_imageResultsByUrl,
                       other._imageResultsByUrl) &&
                   ObjectUtility.Equals<AvailableSonicSuggestions, SonicSuggestion>(_sonicSuggestions,
                       other._sonicSuggestions);
        }

        #endregion

        #region IMonitorHeaderContentFooter

        /// <summary>
        /// Puts the suggestions section first and the image results section second, each as a count
        /// row followed by a data row.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var w = new HtmlWriter();

            AppendDictionaryOfListsMonitorContent("Sonic-Suggestions", w, _sonicSuggestions);
            AppendDictionaryOfListsMonitorContent("Image-Analysis-Result", w, _imageResultsByUrl);

            return w.ToString();
        }

        private void AppendDictionaryOfListsMonitorContent<K, T>(string title, HtmlWriter w,
            Dictionary<K, List<T>> dictionaryOfLists)
            where T : class, IMonitorHeaderContentFooter
        {
            // A null dictionary counts as 0, so the count row is still written and the data row is
            // left empty.
            var sonicSuggestionsCount = dictionaryOfLists?.Count ?? 0;

                w.TableKeyValueRecord($"{title} Count", sonicSuggestionsCount);

            var contentValue =
                WriteSonicDataMonitorHtml(dictionaryOfLists, sonicSuggestionsCount);

            w.TableKeyValueRecord("Data", contentValue);
        }

        private static string WriteSonicDataMonitorHtml<K, T>(Dictionary<K, List<T>> dictionaryOfLists,
            int dictionaryCount)
            where T : class, IMonitorHeaderContentFooter
        {
            var w = new HtmlWriter();

            // A count of 0 skips the table, which also keeps the foreach from running over a null
            // dictionary.
            if (dictionaryCount > 0)
            {
                w.Table();

                foreach (var sonicSuggestionsCollection in dictionaryOfLists)
                {
                    // The key text is the enum name for suggestions or the URL string for image
                    // results.
                    w.TableKeyValueRecord(sonicSuggestionsCollection.Key.ToString(),
                        MonitorQuerySingleton.GetMonitorHeaderContentFooter(Format,
                            sonicSuggestionsCollection.Value));
                }

                w.TableEnd();
            }

            return w.ToString();
        }

        #endregion

        /// <summary>
        /// Covers three cases: no dictionary yet, a new type, or an existing type. sonicSuggestion
        /// is dereferenced in every case, so it must not be null. A new list starts with one item;
        /// an existing list at 256 drops the item.
        /// </summary>
        public void AddSonicSuggestion(SonicSuggestion sonicSuggestion)
        {
            if (_sonicSuggestions == null)
            {
                _sonicSuggestions = new Dictionary<AvailableSonicSuggestions, List<SonicSuggestion>>()
                {
                    [sonicSuggestion.SonicSuggestionType] = new List<SonicSuggestion>() {sonicSuggestion}
                };
                return;
            }

            if (!_sonicSuggestions.TryGetValue(sonicSuggestion.SonicSuggestionType, out var storedSuggestions))
            {
                storedSuggestions = new List<SonicSuggestion>() {sonicSuggestion};
                _sonicSuggestions[sonicSuggestion.SonicSuggestionType] = storedSuggestions;
                return;
            }

            //if we exceeded the count, we just return
            if (storedSuggestions.Count >= MaximumNumberOfSuggestionsPerType)
            {
                return;
            }

            storedSuggestions.Add(sonicSuggestion);
        }

        /// <summary>
        /// Each item goes through AddSonicSuggestion, so the per-type limit applies in list order.
        /// </summary>
        public void AddSonicSuggestions(List<SonicSuggestion> sonicSuggestions)
        {
            sonicSuggestions.ForEach(x => AddSonicSuggestion(x));
        }

        /// <summary>
        /// The image result is stored under the url argument. A URL not yet present is accepted
        /// only while fewer than SyntheticNodeUtility.MaxUrlsPerDomain URLs are held; otherwise it
        /// is dropped together with its result.
        /// </summary>
        public void AddImageAnalysisResults(SonicImageAnalysisResult imageResult, string url)
        {
            if (_imageResultsByUrl == null)
            {
                _imageResultsByUrl = new Dictionary<string, List<SonicImageAnalysisResult>>()
                {
                    [url] = new List<SonicImageAnalysisResult>() { imageResult }
                };
                return;
            }

            if (!_imageResultsByUrl.TryGetValue(url, out var storedImageResults))
            {
                if (_imageResultsByUrl.Count < SyntheticNodeUtility.MaxUrlsPerDomain)
                {
                    _imageResultsByUrl[url] = new List<SonicImageAnalysisResult>() { imageResult };
                }

                return;
            }

            //if we exceeded the count, we just return
            if (storedImageResults.Count >= MaximumNumberOfImageAnalysisResultsPerUrl)
            {
                return;
            }

            storedImageResults.Add(imageResult);
        }

        /// <summary>
        /// Names come from each result's own Url, not from the dictionary key, and duplicates are
        /// counted across all URLs. For example, three results ending in "a.png" become "a.png",
        /// "a(1).png" and "a(2).png". An optimized original with compression level 5 becomes
        /// "5_original_a.png".
        /// </summary>
        public void AssignFileNames()
        {
            Dictionary<string, int> takenFileNames = new Dictionary<string, int>();

            foreach (var anImageResult in _imageResultsByUrl ?? new Dictionary<string, List<SonicImageAnalysisResult>>())
            {
                var imageResults = anImageResult.Value;
                foreach (var imageResult in imageResults)
                {
                    // new Uri throws on a relative or malformed Url, which stops the loop partway
                    // through, leaving earlier results already renamed.
                    var uri = new Uri(imageResult.Url);
                    // The last path segment keeps any trailing slash, such as "img/".
                    var tempFileName = uri.Segments.LastOrDefault();

                    if (imageResult.IsOriginalImage)
                    {
                        tempFileName = $"original_{tempFileName}";
                    }

                    if (imageResult.ImageType == PageSpeedImageType.Optimized && imageResult.CompressionLevel.HasValue)
                    {
                        tempFileName = $"{imageResult.CompressionLevel.Value}_{tempFileName}";
                    }

                    string fileName;
                    // The stored value is how many duplicates of this name came before it,
                    // starting at 0 for the first.
                    if (!takenFileNames.TryGetValue(tempFileName, out var count))
                    {
                        takenFileNames[tempFileName] = 0;
                        fileName = tempFileName;
                    }
                    else
                    {
                        takenFileNames[tempFileName] = count + 1;
                        // The match is case-sensitive and anchored at the end, so "x.PNG" or
                        // "x.gif" takes the other branch and becomes "x.PNG(1)".
                        if (Regex.IsMatch(tempFileName, @"(\.jpg|\.jpeg|\.png)$"))
                        {
                            // Groups[0] is the whole matched extension, so the counter is placed
                            // just before it.
                            fileName = Regex.Replace(tempFileName, @"(\.jpg|\.jpeg|\.png)$",
                                m => $"({takenFileNames[tempFileName]}){m.Groups[0].ToString()}");
                        }
                        else
                        {
                            fileName = $"{tempFileName}({takenFileNames[tempFileName]})";
                        }
                    }

                    imageResult.FileName = fileName;
                }
            }
        }

        /// <summary>
        /// Returns the stored list itself, so changes to it bypass the per-type limit; null means
        /// no dictionary or no entry for that type.
        /// </summary>
        public List<SonicSuggestion> TryGetSonicSuggestionsByType(AvailableSonicSuggestions sonicSuggestionType)
        {
            if (_sonicSuggestions == null || !_sonicSuggestions.TryGetValue(sonicSuggestionType, out var result))
            {
                return null;
            }

            return result;
        }

        public Dictionary<AvailableSonicSuggestions, List<SonicSuggestion>> GetSonicSuggestions() =>
            _sonicSuggestions;

        #region private methods

        /// <summary>
        /// Keys are read as bytes and cast to the enum, the reverse of Write. An entry whose value
        /// is not an array is skipped, leaving that type absent.
        /// </summary>
        private void ReadSonicSuggestions(IDictionary<string, JsonObject> reader)
        {
            if (reader.TryGetValue(JsonSonicSuggestionsKey, out var jsonObject))
            {
                var dictionaryObject = jsonObject.ByteDictionaryObject;
                if (dictionaryObject != null)
                {
                    _sonicSuggestions =
                        new Dictionary<AvailableSonicSuggestions, List<SonicSuggestion>>(2 *
                                                                                         dictionaryObject.Count + 1)
                    ;

                    foreach (var entries in dictionaryObject)
                    {
                        var tempSuggestions = entries.Value.ArrayObject;

                        if (tempSuggestions != null)
                        {
                            _sonicSuggestions[(AvailableSonicSuggestions)entries.Key] =
                                tempSuggestions
                                    .Select(x => new SonicSuggestion().FromJsonObject(x))
                                    .ToList();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entries whose value is not an array are skipped; if the JSON dictionary is present, the
        /// result is an empty dictionary rather than null, even when every entry is skipped.
        /// </summary>
        private void ReadImageResultsByUrl(IDictionary<string, JsonObject> reader)
        {
            if (reader.TryGetValue(JsonImageResultsByUrlKey, out var jsonObject))
            {
                var dictionaryObject = jsonObject.DictionaryObject;
                if (dictionaryObject != null)
                {
                    _imageResultsByUrl =
                        new Dictionary<string, List<SonicImageAnalysisResult>>(dictionaryObject.Count);

                    foreach (var entries in dictionaryObject)
                    {
                        var tempResults = entries.Value.ArrayObject;

                        if (tempResults != null)
                        {
                            _imageResultsByUrl[entries.Key] =
                                tempResults
                                    .Select(x => new SonicImageAnalysisResult().FromJsonObject(x))
                                    .ToList();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts from null and lets RandomizeUtility create and fill the list, with its length
        /// drawn from randomCount.
        /// </summary>
        private static List<T> RandomizeList<T>(IDictionary<string, RandomizeParameter> parameters,
            RandomizeParameter randomCount)
            where T : class, IRandomize, new()
        {
            List<T> result = null;
            RandomizeUtility.RandomizeList(ref result, parameters,
                RandomizeUtility.RandomInt(parameters, randomCount), true);
            return result;
        }

        #endregion
    }
}
