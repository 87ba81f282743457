using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Services.MicroserviceProcess.Internal.Policies
{
    /// <summary>
    /// Policy for JSON file-backed microservice state global repository.
    /// </summary>
    [PolicyDescription("Policy settings for the global microservice JSON-formatted global state data repository object 'JsonFileMicroserviceStateRepository'.")]
    internal interface IJsonFileMicroserviceStateRepositoryPolicy
    {
        /// <summary>
        /// The pathspec and name of the JSON file to use as the backing store of the repository,
        /// usually formatted as  "/<data_directory>/<filename>.json" or "<data_direectory>\<filename>.json".
        /// (File paths are O/S dependent and may contain '\' or '/' in a pathspec.)
        /// </summary>
        [PolicyDescription("The complete path and filename to the backing store JSON file. This must be a valid filename and not be an empty or all-whitespace string. Any directory path must already exist in the file system and must be RW by the microservice.")]
        string FileName { get; }
    }
}
