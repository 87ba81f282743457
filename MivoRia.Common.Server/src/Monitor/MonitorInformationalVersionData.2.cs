using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.IO;
using System.Text;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
namespace MivoRia.Common.Server.Monitor
{
///<summary>Contains the build time, environment and all repository version data.
///</summary>
///<category>Content</category>
public class MonitorInformationalVersionData : BaseVersionedDataAutoMember, IEquatable<MonitorInformationalVersionData>, IJsonReaderWriter, IDataValidator, IMonitorContent
{
public const string ClassName = "MonitorInformationalVersionData";
public const int CurrentVersionValue = 1;

private const string JsonKeyRepositoryVersions = "RepositoryVersions";
private const string JsonKeyEnvironment = "Environment";
private const string JsonKeyBuildTime = "BuildTime";

#region Members

private List<MonitorRepositoryVersionData> _listRepositoryVersions;
private string _environment;
private DateTime _buildTime;
private bool _wasReadValid;

///<Comment>When was this binary built.</Comment>
[AutoMember(RndHasValuePercentage = 100)]
public DateTime BuildTime
{
get => _buildTime;
set => _buildTime = value;
}

///<Comment>The environment name, i.e. debug or release.</Comment>
[AutoMember(RndHasValuePercentage = 100)]
public string Environment
{
get => _environment;
set => _environment = value;
}

/// <summary>A list of all repositories with their corresponding version information. </summary>
[AutoMember(RndName = "$Count", RndFixedCount = 3)]
public List<MonitorRepositoryVersionData> RepositoryVersions
{
get => _listRepositoryVersions;
set => _listRepositoryVersions = value;
}

#endregion

#region BaseVersionedData

///<summary>The current version.
///</summary>
public override byte CurrentVersion => CurrentVersionValue;
/// <summary>
/// One slot for the version plus the three data keys counted twice, e.g. 1 + 3 * 2 = 7.
/// </summary>
public override int  DictionaryCapacity => 1 + 3 * 2; // Version + Read()

///<summary>Only for testing.</summary>
public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
{
return RandomizeUtility.GetVersionParameters(version, parameters,
CurrentVersionValue, "MonitorInformationalVersionData.Version");
}
#endregion
#region IEquatable
/// .Returns:
///     true if the current object is equal to the other parameter; otherwise, false.
public bool Equals(MonitorInformationalVersionData other)
{
// Build times are compared truncated to whole seconds so an object equals its own JSON round trip.
var r = BuildTime.TruncateToSecond().Equals(other.BuildTime.TruncateToSecond()) &&
String.Equals(_environment, other._environment) &&
ObjectUtility.Equals<MonitorRepositoryVersionData>(_listRepositoryVersions, other._listRepositoryVersions, false);
return r;
}
#endregion
#region IJsonReader
/// <summary>Resets the data and reads the data members from a dictionary object.</summary>
public void Read(JsonObject r)
{
// Reset clears the validity flag first, so a null or non-dictionary input leaves the object
// invalid.
Reset();
if (r?.IsDictionary ?? false)
{
Read(r.DictionaryObject);
}
}

///<summary>Read the data member(s) into a dictionary object.
///</summary>
public override void Read(IDictionary<string, JsonObject> reader)
{
var rCount = reader.Count;
// A valid reader holds exactly BuildTime and Environment, plus optionally RepositoryVersions; any
// other key count or a missing required key leaves the object invalid with all members reset.
_wasReadValid = rCount >= 2 &&
rCount <= 3 &&
reader.ContainsKey(JsonKeyBuildTime) &&
reader.ContainsKey(JsonKeyEnvironment);
if (!_wasReadValid)
return;

if (rCount == 3)
{
_wasReadValid = reader.ContainsKey(JsonKeyRepositoryVersions);
if (!_wasReadValid)
return;
}
var r = new JsonDeserializer(reader);
if (rCount > 2)
{
// Each repository entry must itself validate; the first invalid entry stops reading, leaving
// BuildTime and Environment unset.
r.GetListWithObjects(JsonKeyRepositoryVersions, out _listRepositoryVersions);
var rRepoVersionCount = _listRepositoryVersions?.Count ?? 0;
for (int rIndex=0;rIndex<rRepoVersionCount;rIndex++)
{
var rRepositoryVersion = _listRepositoryVersions[rIndex];
_wasReadValid = rRepositoryVersion.IsDataValid();
if(!_wasReadValid)
return;
}
}
var rValue = r.GetString(JsonKeyBuildTime);
// BuildTime is written as local time via ToString() and parsed back here, so the value is
// converted to UTC; the round trip drops sub-second precision, which is why Equals compares at
// second resolution.
_wasReadValid = DateTime.TryParse(rValue, out var rBuildTime);
if (!_wasReadValid)
return;
_buildTime = rBuildTime.ToUniversalTime();
_environment = r.GetString(JsonKeyEnvironment);
// An empty or whitespace environment or a MinValue build time makes the read invalid even when all
// keys were present.
_wasReadValid = _buildTime != DateTime.MinValue && !String.IsNullOrWhiteSpace(_environment);
}
#endregion
#region IJsonWriter
/// <summary>Writes the data members into a new dictionary object.</summary>
public void Write(out JsonObject w)
{
var rDictionary = new Dictionary<string, JsonObject>(DictionaryCapacity);
w = new JsonObject(rDictionary);
Write(rDictionary);
}

///<summary>Writes the data members into a dictionary object.
///</summary>
public override void Write(IDictionary<string, JsonObject> dictionary)
{
var sb = new JsonSerializationBuilder(dictionary);
sb.AddEntry(JsonKeyBuildTime, _buildTime.ToLocalTime().ToString())
.AddEntry(JsonKeyEnvironment, _environment);
// The repository key is written only when the list has entries, so a written object carries 2 or 3
// keys, matching the counts Read accepts.
if(0 < (_listRepositoryVersions?.Count ?? 0) )
sb.AddEntry(JsonKeyRepositoryVersions, JsonObject.ConvertListToJsonObject(_listRepositoryVersions));
}
#endregion
#region IDataValidator
/// <summary>Returns true if the data was successfully read by the Read method and, which acts like an data member validator.
/// For the set constructors, this flag is not set. A completely empty object is invalid.
/// </summary>
public bool IsDataValid()
{
return _wasReadValid;
}
#endregion
#region IMonitorContent

public override string GetMonitorContent(MonitorFormat format)
{
var sw = new HtmlWriter()
.Table().TableKeyValueHeader()
.TableKeyValueRecord(JsonKeyEnvironment, _environment)
.TableKeyValueRecord("Build-Time (UTC)",_buildTime)
.TableKeyValueRecord("Repository-Versions",MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listRepositoryVersions))
.TableEnd();
return sw.ToString();
}

#endregion
/// <summary>
/// Restores the empty state, which IsDataValid reports as invalid.
/// </summary>
public void Reset()
{
_buildTime = DateTime.MinValue;
_environment = null;
_listRepositoryVersions = null;
_wasReadValid = false;
}
}
}
