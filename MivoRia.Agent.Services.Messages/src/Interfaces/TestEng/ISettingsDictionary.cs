using System.Collections.Generic;


namespace MivoRia.Agent.Services.Messages.Interfaces.TestEng
{
    /// <summary>
    /// This is the read-only view. Writers use ISettingsDictionaryMutable.
    /// </summary>
    public interface ISettingsDictionary
    {
        //Get
        string this[string key] { get; }

        //Structured for enumeration
        IEnumerable<KeyValuePair<string, string>> GetEnumerable();
    }

    /// <summary>
    /// This is the writable twin of ISettingsDictionary, with the same enumeration shape.
    /// </summary>
    public interface ISettingsDictionaryMutable
    {
        //Get or Set
        string this[string key] { get; set; }

        //Structured for enumeration
        IEnumerable<KeyValuePair<string, string>> GetEnumerable();
    }
}
