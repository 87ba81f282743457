using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;
using System.Linq;
using System.Security;

using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Support;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal {

  /// <inheritdoc />
  /// <remarks>
  /// Default implementation of <see cref="ICtmMetadataManager"/>.
  /// </remarks>
  internal class CtmMetadataManager : ICtmMetadataManager {

    private readonly IFileSystem _fileSystem;
    private readonly IGmGlobalPolicy _globalPolicy;
    private readonly ILog _logger;
    private readonly ICtmManifestReader _reader;
    private readonly ICtmMetadataValidator _metadataValidator;
    /// <summary>
    /// Keyed by scheme id with the default ordinal, case-sensitive comparer, so "cli" and "CLI" are
    /// distinct keys.
    /// </summary>
    private readonly Dictionary<string, ICtmMetadata> _ctmsMetadata = new ();
    private readonly string[] _schemeIdList = Array.Empty<string>();

    /// <summary>
    /// Initializes an instance of
    /// <see cref="CtmMetadataManager" /> class
    /// </summary>
    public CtmMetadataManager(
        ICtmMetadataValidator metadataValidator,
        ICtmManifestReader reader,
        IGmGlobalPolicy globalPolicy,
        ILoggerServices loggerServices,
        IFileSystem fileSystem) {
      _metadataValidator = metadataValidator ?? 
          throw new ArgumentNullException(nameof(metadataValidator));
      _reader = reader ?? throw new ArgumentNullException(nameof(reader));
      _globalPolicy = globalPolicy ?? throw new ArgumentNullException(nameof(globalPolicy));
      if(loggerServices?.GetLogger(this.GetType()) is ILog temp)
          _logger = temp;
      else throw new ArgumentNullException(nameof(loggerServices));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
      // Discovery must finish before the keys are copied; the snapshot is never refreshed
      // afterwards.
      DiscoverCtms();
      _schemeIdList = _ctmsMetadata.Keys.ToArray();
    }

    /// <inheritdoc />
    public string[] SupportedSchemeIds => _schemeIdList;

    /// <inheritdoc />
    /// <param name="monitorSchemeId">The monitor scheme identifier.</param>
    /// <param name="metadata">The Mivoria CLI base monitor metadata
    /// that was found to exist for the provided threshold.</param>
    /// <returns><see langword="true" /> if a Mivoria CLI base monitor
    /// metadata was found to exist; otherwise, <see langword="false" />.</returns>
    /// <exception cref="ArgumentException">Thrown if <paramref name="monitorSchemeId"/>
    /// is <see langword="null" />, empty or consists of only whitespace characters.</exception>
    public bool TryGetCtmMetadata(string monitorSchemeId, out ICtmMetadata metadata) {
      GeneralValidationHelper.VerifyArgument(monitorSchemeId,
          nameof(monitorSchemeId),
          GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

      // A missing key is logged as an error and reported through the return value rather than
      // thrown.
      if(!_ctmsMetadata.TryGetValue(monitorSchemeId, out metadata)){
        _logger.Error($"Key {monitorSchemeId} does not exist in dictionary {
            nameof(_ctmsMetadata)}.");

        metadata = null;
        return false;
      }

      return true;
    }

    /// <summary>
    /// Appends the specified CtmMetadata to Metadata dictionary.
    /// With SchemeIds as the dictionary's keys.
    /// </summary>
    /// <param name="ctm">The instance of CLI base Monitor metadata to append
    /// to the dictionary.</param>
    private void Append(ICtmMetadata ctm) {
      if(ctm == null)
        throw new ArgumentNullException(nameof(ctm));

      // Add an entry for each of the supported Scheme IDs
      foreach(string schemeId in ctm.SchemeIds) {
        // Add throws ArgumentException when two tools declare the same scheme id. That exception
        // is not one the discovery loop catches, so it aborts discovery. A failure partway through
        // also leaves the tool's earlier scheme ids registered.
        _ctmsMetadata.Add(schemeId, ctm);
      }
    }

    /// <summary>
    /// Check for duplicate CTMs.
    /// </summary>
    /// <param name="ctmName">The CTM name</param>
    /// <exception cref="FatalPluginMonitorException">Duplicate CTMs exist</exception>
    private void CheckForDuplicateCtm(string ctmName) {
      GeneralValidationHelper.VerifyArgument(ctmName, nameof(ctmName),
          GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

      // Names are compared case-insensitively, so "Foo" and "foo" collide. A duplicate aborts all
      // discovery instead of skipping one tool.
      if(_ctmsMetadata.Values.Any(x => string.
          Equals(x.Name, ctmName, StringComparison.OrdinalIgnoreCase))) {
        throw new FatalPluginMonitorException(GeneralMonitorPlugin.MonitorName,
            $"The CLI-based Test Monitor with same name: {ctmName} already exist.");
      }
    }

    /// <summary>
    /// Discover all the CLIs that are supported to run.
    /// </summary>
    private void DiscoverCtms() {
      // Each folder is handled independently; reader and validation failures skip only that
      // folder, while any other exception ends discovery.
      foreach(string ctmFolderPath in GetCtmDirectories()) {
        try {
          string manifestFilePath =
              _fileSystem.Path.Combine(ctmFolderPath, _globalPolicy.ManifestFileName);

          string checksumFilePath =
              _fileSystem.Path.Combine(ctmFolderPath, _globalPolicy.ManifestChecksumFileName);

          ICtmMetadata cliMetadata = _reader.ReadManifest(manifestFilePath, checksumFilePath);

          if(cliMetadata == null) {
            this._logger.Error($"Error during {nameof(DiscoverCtms)}. " +
                $"Reading manifest returned no metadata for the monitor {ctmFolderPath}. " +
                $"Hence skipping this monitor and continuing with the next monitor.");
            continue;
          }

          // Runs before the metadata is validated, so a null or blank Name fails here with the
          // helper's argument exception rather than as a validation error.
          CheckForDuplicateCtm(cliMetadata.Name);

          // The location must be set before validation, because component paths are resolved
          // relative to it.
          SetMonitorAbsolutePath(cliMetadata, ctmFolderPath);

          _metadataValidator.Validate(cliMetadata);

          Append(cliMetadata);
        } catch(CtmReaderException ex) {
          this._logger.Error($"Error during {nameof(DiscoverCtms)}. " +
              $"Reading manifest failed for the monitor {ctmFolderPath}. " +
              $"Hence skipping this monitor and continuing with the next monitor.", ex);
        } catch(CtmValidationException ex) {
          this._logger.Error($"Error during {nameof(DiscoverCtms)}. " +
              $"Components validation failed for the monitor {ctmFolderPath}. " +
              $"Hence skipping this monitor and continuing with the next monitor.", ex);
        }
      }
    }

    /// <summary>
    /// First identifies the CTM directories present from Base location.
    /// If preferred location is provided then check if it is valid and exists.
    /// If preferred location's duplication, select it over base location's directories.
    /// </summary>
    private Dictionary<string,string>.ValueCollection GetCtmDirectories() {
      var ctmDirs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

      if(_fileSystem.Directory.Exists(_globalPolicy.CtmBaseLocation)) {
        // An unreadable base folder is fatal, whereas a missing one just yields no tools.
        if(!TryEnumerateCtmDirectories(_globalPolicy.CtmBaseLocation, out ctmDirs)) {
          ThrowFatalPluginMonitorException("Error in GetCtmDirectories", new IOException(
              $"Failed to enumerate CTM base location ({_globalPolicy.CtmBaseLocation})."));
        }
      }

      if(!String.IsNullOrEmpty(_globalPolicy.CtmPreferredLocation)) {
        if(_fileSystem.Directory.Exists(_globalPolicy.CtmPreferredLocation)) {
          // An enumeration failure at the preferred location is already logged and is otherwise
          // ignored, keeping the base results.
          if(TryEnumerateCtmDirectories(_globalPolicy.CtmPreferredLocation, out var preferredLocationCtmDirs)) {
            foreach(var preferredLocationCtmDir in preferredLocationCtmDirs) {
              _logger.Debug($"Preferred CTM found at location {preferredLocationCtmDir.Value} " +
                            $"is overriding the {preferredLocationCtmDir.Key} CTM found previously.");

              // Folder names are the keys and are compared case-insensitively, so a preferred
              // "ToolA" replaces a base "toola".
              ctmDirs[preferredLocationCtmDir.Key] = preferredLocationCtmDir.Value;
            }

          }
        } else {
          _logger.Debug($"CTM preferred location ({_globalPolicy.CtmPreferredLocation}) not found. " +
              $"Using base location only.");
        }
      }

      return ctmDirs.Values;
    }

    /// <summary>
    /// Try enumerate CTM directories. Errors are logged (but swallowed).
    /// </summary>
    /// <param name="location">The directory to enumerate.</param>
    /// <param name="directories">The result directories. This value is
    /// never <see langword="null"/>.</param>
    /// <returns><see langword="true"/> iff the enumeration was successfully.</returns>
    private bool TryEnumerateCtmDirectories(string location, out Dictionary<string,string> directories)
    {
      // Assigned before the try so the out value is non-null even when enumeration fails.
      directories = new (StringComparer.OrdinalIgnoreCase);
      try {
        // Enumeration is lazy, so access errors may surface during iteration, still inside this
        // try.
        foreach(string directory in this._fileSystem.Directory.EnumerateDirectories(location)) {
          // Use Path.GetFileName because it really just returns the trimmed trailing path component.
          // MSDN: (https://learn.microsoft.com/en-us/dotnet/api/system.io.path.getfilename?view=net-7.0)
          // "This method does not interpret file system information structures. It removes any characters 
          // from the last directory separator char (":", "/" or "\") to the end of the path string."
          directories[Path.GetFileName(directory)] = directory;
        }
        return true;
      } catch(IOException ex) {
        HandleEnumerateDirectoriesFailed(ex);
      } catch(UnauthorizedAccessException ex) {
        HandleEnumerateDirectoriesFailed(ex);
      } catch(SecurityException ex) {
        HandleEnumerateDirectoriesFailed(ex);
      }

      return false;
    }

    private void HandleEnumerateDirectoriesFailed(Exception ex) {
      _logger.Error($"Error during {nameof(TryEnumerateCtmDirectories)}. " +
          $"Could not enumerate directories. " +
          $"Exception: {ex.GetType().Name}, Message: {ex.Message}", ex);
    }

    /// <summary>
    /// Requires the metadata to also implement ICtmMetadataMutable; otherwise the cast throws
    /// InvalidCastException, which the discovery loop does not catch.
    /// </summary>
    private static void SetMonitorAbsolutePath(ICtmMetadata metadata, string path) {
      if(metadata == null)
        throw new ArgumentNullException(nameof(metadata));

      GeneralValidationHelper.VerifyArgument(path, nameof(path),
          GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

      ((ICtmMetadataMutable)metadata).MonitorLocation = path;
    }

    private static void
    ThrowFatalPluginMonitorException(string message, Exception innerEx) {

      throw new FatalPluginMonitorException(GeneralMonitorPlugin.MonitorName, message, innerEx);
    }
  }
}
