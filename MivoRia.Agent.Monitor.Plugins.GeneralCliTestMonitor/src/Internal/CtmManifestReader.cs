/*
 * Turns one CTM's manifest into metadata. It reads the expected checksum from a separate checksum
 * file, has the manifest validator compare that checksum with the manifest, and only then
 * deserializes the manifest's JSON with Newtonsoft.Json using the injected serializer settings.
 * File checks and reads go through the injected IFileSystem. Two private helpers always throw and
 * wrap path, access, missing-file and JSON errors in CtmReaderException, while a checksum mismatch
 * arrives from the validator as CtmValidationException. CtmMetadataManager calls ReadManifest once
 * per monitor folder and skips the folder on either exception or on a null result.
 */
using System;
using System.IO;
using System.IO.Abstractions;

using MivoRia.Agent.Foundation.String;

using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Entities;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using Newtonsoft.Json;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal {

  /// <inheritdoc />
  /// <remarks>
  /// Default implementation of <see cref="ICtmManifestReader"/>.
  /// </remarks>
  internal class CtmManifestReader : ICtmManifestReader 
  {
    /// <summary>
    /// Existence checks and both file reads use this abstraction instead of System.IO directly.
    /// </summary>
    private readonly IFileSystem _fileSystem;
    private readonly IGmJsonSerializerSettings _jsonSerializerSettings;
    private readonly ILog _logger;
    private readonly ICtmManifestFileValidator _manifestValidator;

    /// <summary>
    /// Initializes an instance of
    /// <see cref="ICtmManifestReader" /> class
    /// </summary>
    public CtmManifestReader(ICtmManifestFileValidator manifestValidator,
        IGmJsonSerializerSettings jsonSerializerSettings,
        ILoggerServices loggerServices, IFileSystem fileSystem) {

      _manifestValidator = manifestValidator ?? 
          throw new ArgumentNullException(nameof(manifestValidator));
      _jsonSerializerSettings = jsonSerializerSettings ?? 
          throw new ArgumentNullException(nameof(jsonSerializerSettings));
      if(loggerServices?.GetLogger(this.GetType()) is ILog temp)
          _logger = temp;
      else throw new ArgumentNullException(nameof(loggerServices));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
    }

    /// <inheritdoc />
    /// <param name="manifestFile">The Manifest File.</param>
    /// <param name="manifestChecksumFile">The Manifest Checksum File.</param>
    /// <exception cref="CtmValidationException">Thrown if manifest file validation failed.</exception>
    /// <exception cref="CtmReaderException">Thrown if input parameters are invalid,
    /// Manifest file deserialization failed.</exception>
    public ICtmMetadata ReadManifest(string manifestFile, string manifestChecksumFile) {
      GeneralValidationHelper.VerifyArgument(manifestFile, nameof(manifestFile), 
          GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

      GeneralValidationHelper.VerifyArgument(manifestChecksumFile, nameof(manifestChecksumFile),
          GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

      // The checksum is read first and the manifest validated before any parsing. A checksum that
      // cannot be read or does not match therefore ends the method with CtmReaderException or
      // CtmValidationException before any JSON is deserialized.
      _manifestValidator.Validate(manifestFile, ReadManifestChecksum(manifestChecksumFile));

      // The null initializer is needed because the compiler cannot see that the catch helpers
      // always throw. After the try this value is non-null unless the deserializer itself returned
      // null.
      CtmMetadata ctmMetadata = null;

      try {
        // This is thrown inside the try so the ArgumentException handler wraps it. The blank
        // checks above run outside the try and propagate unwrapped.
        if (manifestFile.ContainsInvalidPathChars()) {
          throw new ArgumentException($"Manifest file '{manifestFile}' contains invalid file name characters.");
        }

        // A missing manifest becomes FileNotFoundException here, which the handler below wraps as
        // CtmReaderException.
        if(!_fileSystem.File.Exists(manifestFile)){
          throw new FileNotFoundException(
              $"Manifest file not found at: {manifestFile}");
        }

        // Newtonsoft returns null for text that is empty after trimming, so this method can return
        // null without throwing; the caller then skips that tool.
        ctmMetadata = JsonConvert.DeserializeObject<CtmMetadata>(
            _fileSystem.File.ReadAllText(manifestFile).Trim(),
            _jsonSerializerSettings.Settings
        );
      } catch(FileNotFoundException fnfEx){
        // Each handler rethrows as CtmReaderException carrying the manifest path, so callers need
        // only one exception type for read, path, access and JSON errors.
        ThrowCtmManifestReaderException(manifestFile, fnfEx);
      } catch (JsonException jsonSerEx) {
        ThrowCtmManifestReaderException(manifestFile, jsonSerEx);
      } catch (PathTooLongException pathEx) {
        ThrowCtmManifestReaderException(manifestFile, pathEx);
      } catch (UnauthorizedAccessException uaEx) {
        ThrowCtmManifestReaderException(manifestFile, uaEx);
      } catch (ArgumentException argEx) {
        ThrowCtmManifestReaderException(manifestFile, argEx);
      }

      return ctmMetadata;
    }

    /// <summary>
    /// Gets the CTM manifest checksum from the specified checksum file.
    /// </summary>
    /// <param name="checksumFile">The checksum file</param>
    /// <returns>The checksum string</returns>
    /// <exception cref="CtmReaderException">Error reading CTM manifest checksum</exception>
    protected string ReadManifestChecksum(string checksumFile) {
      // Blank paths fail here, outside the try, so they are not wrapped as CtmReaderException.
      GeneralValidationHelper.VerifyArgument(checksumFile, nameof(checksumFile), 
          GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

      string checksum = null;

      try {
        if (checksumFile.ContainsInvalidPathChars()) {
          throw new ArgumentException(
              $"Checksum file '{checksumFile}' contains invalid file name characters.");
        }

        if(!_fileSystem.File.Exists(checksumFile)){
          throw new FileNotFoundException(
              $"Checksum file not found at: {checksumFile}");
        }

        // Trimming drops surrounding whitespace such as a trailing newline. A file holding
        // "abc123\n" yields "abc123" for the validator's comparison.
        checksum = _fileSystem.File.ReadAllText(checksumFile).Trim();

      } catch(FileNotFoundException fnfEx){
          // This is the same wrapping as in ReadManifest, but the message names the checksum file.
          ThrowCtmManifestChecksumReaderException(checksumFile, fnfEx);
      } catch (PathTooLongException pathEx) {
        ThrowCtmManifestChecksumReaderException(checksumFile, pathEx);
      } catch (UnauthorizedAccessException uaEx) {
        ThrowCtmManifestChecksumReaderException(checksumFile, uaEx);
      } catch (ArgumentException argEx) {
        ThrowCtmManifestChecksumReaderException(checksumFile, argEx);
      }

      // The value is non-null here, because every failure path above throws.
      return checksum;
    }

    /// <summary>
    /// Always throws, but it is declared void, so callers still need their own return statement
    /// after the try.
    /// </summary>
    private void ThrowCtmManifestChecksumReaderException(string checksumFile, Exception ex) {
      throw new CtmReaderException(
          $"Error reading the CTM manifest checksum file ({checksumFile}).", ex);
    }

    private void ThrowCtmManifestReaderException(string manifestFile, Exception ex) {
      throw new CtmReaderException(
          $"Error reading the CTM metadata from Manifest file ({manifestFile}).", ex);
    }

  }
}
