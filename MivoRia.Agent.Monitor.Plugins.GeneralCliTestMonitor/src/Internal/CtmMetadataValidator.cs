using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Abstractions;

using MivoRia.Agent.Foundation.String;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal {

  /// <inheritdoc />
  /// <remarks>
  /// Default implementation of <see cref="ICtmMetadataValidator"/>.
  /// </remarks>
  internal class CtmMetadataValidator : ICtmMetadataValidator
  {
    private readonly IGmGlobalPolicy _globalPolicy;
    private readonly IFileSystem _fileSystem;
    private readonly ILog _logger;
    private readonly ISecurityHelper _securityHelper;

    /// <summary>
    /// Initializes an instance of
    /// <see cref="CtmMetadataValidator" /> class
    /// </summary>
    public CtmMetadataValidator(IGmGlobalPolicy globalPolicy, ILoggerServices loggerServices, ISecurityHelper securityHelper, IFileSystem fileSystem) {
      _globalPolicy = globalPolicy ?? throw new ArgumentNullException(nameof(globalPolicy));
      if(loggerServices?.GetLogger(this.GetType()) is ILog temp)
          _logger = temp;
      else throw new ArgumentNullException(nameof(loggerServices));
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
      _securityHelper = securityHelper ?? throw new ArgumentNullException(nameof(securityHelper));
    }

    /// <inheritdoc />
    /// <param name="metadata">The Mivoria CLI base monitor metadata object.</param>
    /// <exception cref="CtmValidationException">Thrown if <paramref name="metadata"/>
    /// fails any one of the validations done over the properties encapsulated in
    /// <paramref name="metadata"/>.</exception>
    public void Validate(ICtmMetadata metadata) {
      if(metadata == null)
        throw new ArgumentNullException(nameof(metadata));

      try {
        // Checking if manifest version check failed.
        if(metadata.ManifestVersion != _globalPolicy.ManifestFileVersion) {
          throw new CtmValidationException(
              $"ManifestVersion {metadata.ManifestVersion} from manifest file of monitor {metadata.Name} " +
              $"is not matching with the version {_globalPolicy.ManifestFileVersion} that GeneralCliTestMonitor plugin is aware of.");
        }

        if(!ValidateName(metadata.Name)) {
          throw new CtmValidationException(
              $"Validation of '{nameof(metadata.Name)}' field of manifest file failed " +
              $"for Test Monitor {metadata.Name}");
        }
        // Checks run in order and stop at the first failure, so the log names only the first bad
        // field.
        if(!ValidateMonitorVersion(metadata.MonitorVersion)) {
          throw new CtmValidationException(
              $"Validation of '{nameof(metadata.MonitorVersion)}' field of manifest file failed " +
              $"for Test Monitor {metadata.Name}");
        }

        if(!ValidateSchemeIds(metadata.SchemeIds)) {
          throw new CtmValidationException(
              $"Validation of '{nameof(metadata.SchemeIds)}' field of manifest file failed " +
              $"for Test Monitor {metadata.Name}");
        }

        // Components are checked last, as they need disk access and a MonitorLocation already set
        // by the manager.
        if(!ValidateComponents(metadata.Components, metadata.MonitorLocation)) {
          throw new CtmValidationException(
              $"Validation of '{nameof(metadata.Components)}' field of manifest file failed " +
              $"for Test Monitor {metadata.Name}");
        }
      } catch(FileNotFoundException fnfEx) {
        // Converts the exceptions that ValidateComponents throws into CtmValidationException, so
        // the discovery loop skips the tool instead of aborting. Other exceptions, such as a
        // NullReferenceException from a null collection, are not caught.
        ThrowCtmFieldsValidationException(fnfEx);
      } catch(ArgumentException argEx) {
        ThrowCtmFieldsValidationException(argEx);
      }
    }

    /// <summary>
    /// Validates the <paramref name="components"/>.
    /// Currently checks if file exists for all the components
    /// </summary>
    /// <param name="components">Represents collection ofcomponent entities in a CLI Base monitor metadata.</param>
    /// <param name="monitorLocation">absolute directory path for the installed monitor.</param>
    /// <exception cref="ArgumentException">Thrown if the path provided is empty or invalid,
    /// </exception>
    private bool ValidateComponents(IReadOnlyList<ICtmComponent> components, string monitorLocation) {
      // An empty list passes, so a tool with no components is accepted.
      foreach( ICtmComponent element in components){

        // Validate Path field
        if (element.Path.ContainsInvalidPathChars()) {
          throw new ArgumentException($"Component path '{element.Path}' contains invalid path/filename characters.");
        }

        // Validate relative file path
        string filePath = _fileSystem.Path.Combine(monitorLocation, element.Path);
        if(!_fileSystem.File.Exists(filePath)) {
          throw new FileNotFoundException(
              $"Component file not found at: {filePath}." +
              $"Aborting the validation for all other remaining components as well.");
        }
      }
     
      // Failures throw rather than return false, so this method returns only true.
      return true;
    }

    /// <summary>
    /// Validates the <paramref name="manifestName"/> string.
    /// </summary>
    /// <param name="manifestName">Represents a base monitor name.</param>
    /// <returns><see langword="false" /> if any validations of
    /// <paramref name="manifestName"/> fails.
    /// <para>Here are a list of validations that this method performs:
    ///  <paramref name="manifestName"/> is <see langword="null" />.
    ///  <paramref name="manifestName"/> is an empty string ("").
    ///  <paramref name="manifestName"/> contains only pure whitespace
    /// characters (such as " ").
    ///  The length of the <paramref name="manifestName"/> exceeded the
    /// character count set in <see cref="IGmGlobalPolicy.ManifestNameMaxLength"/>.
    /// </para>
    /// <para>
    /// Each logged error message will contain information about
    /// which validation(s) failed.
    /// </para>
    /// </returns>
    private bool ValidateName(string manifestName) {
      if(!ValidateNullEmptyWhitespaceAndMaxLength(
          paramName: nameof(manifestName), 
          parameter: manifestName, 
          length: _globalPolicy.ManifestNameMaxLength))
        return false;

      return true;
    }

    /// <summary>
    /// Validates if the <paramref name="parameter"/>, checking if
    /// is <see langword="null" />, an empty string ("") OR contains only pure
    /// whitespace characters (such as " "). Also checks if the parameter length
    /// does not exceed <paramref name="length"/>.
    /// </summary>
    /// <param name="paramName">Parameter Name whose value is parameter value pair.</param>
    /// <param name="parameter">Value to be validated.</param>
    /// <param name="length">Character limit length.</param>
    /// <returns><see langword="false" /> if any of the parameter validations fails.
    /// <para>Here are a list of validations that this method performs:
    /// parameter is <see langword="null" />.
    /// parameter is an empty string ("").
    /// parameter contains only pure whitespace characters (such as " ").
    /// Limit if the string exceeds character limit of the length.
    /// </para>
    /// </returns>
    private bool ValidateNullEmptyWhitespaceAndMaxLength(string paramName, string parameter, int length) {
      // The checks go from narrowest to broadest so that each failure logs a specific message.
      if (parameter == (String) null){
        _logger.Error($"'{paramName}' field in manifest file is null.");
        return false;
      }
      if (String.IsNullOrEmpty(parameter)){
        _logger.Error($"'{paramName}' field in manifest file is Empty('')");
        return false;
      }
      if (string.IsNullOrWhiteSpace(parameter)){
        _logger.Error($"'{paramName}' field in manifest file consists of only Whitespace characters.");
        return false;
      }
      // A limit of 0 rejects every non-blank value.
      if(parameter.Length > length) {
        _logger.Error($"'{paramName}' filed in manifest file is of length {parameter.Length} " +
            $"which exceeding the defined character limit {length}");
        return false;
      }
      return true;
    }
    
    /// <summary>
    /// Validates the <paramref name="monitorVersion"/> string.
    /// </summary>
    /// <param name="monitorVersion">Represents a CLI Base Monitor version.</param>
    /// <returns><see langword="false" /> if any of the validations of
    /// <paramref name="monitorVersion"/> fails.
    /// <para>Here are a list of validations that this method performs:
    ///  <paramref name="monitorVersion"/> is <see langword="null" />.
    ///  The length of the <paramref name="monitorVersion"/> exceeded the
    /// character count set in <see cref="IGmGlobalPolicy.ManifestMonitorVersionMaxLength"/>.
    /// </para>
    /// <para>
    /// Each logged error message will contain information about
    /// which validation(s) failed.
    /// </para>
    /// </returns>
    private bool ValidateMonitorVersion(Version monitorVersion) {
      if(null == monitorVersion){
        _logger.Error($"'monitorVersion' field in manifest file is null.");
        return false;
      }

      if (!ValidateNullEmptyWhitespaceAndMaxLength(
          paramName: nameof(monitorVersion), 
          parameter: monitorVersion.ToString(),
          length: _globalPolicy.ManifestMonitorVersionMaxLength))
        return false;
      
      return true;
    }

    /// <summary>
    /// Validates the array of <paramref name="schemeIds"/>(s) list string.
    /// </summary>
    /// <param name="schemeIds">Represents a list of scheme Ids.</param>
    /// <returns><see langword="false" /> if any of the validations
    /// of <paramref name="schemeIds"/> list fails.
    /// <para>Here are a list of validations that this method performs:
    /// List of <paramref name="schemeIds"/> is not empty.
    /// Each element in the list of <paramref name="schemeIds"/> is not equal null.
    /// Each element in the list of <paramref name="schemeIds"/> is not equal to an empty string ("").
    /// Each element in the list of <paramref name="schemeIds"/> contains only pure whitespace
    /// characters (such as " ").
    /// The length of the <paramref name="schemeIds"/> exceeded the
    /// character count set in <see cref="IGmGlobalPolicy.ManifestSchemeIdMaxLength"/>.
    /// Each element in the list of <paramref name="schemeIds"/> is a valid URI scheme.
    /// </para>
    /// <para>
    /// Each logged error message will contain information about
    /// which validation(s) failed.
    /// </para>
    /// </returns>
    private bool ValidateSchemeIds(IReadOnlyList<string> schemeIds) {
      // A tool with no scheme ids would register no keys and could never be selected, so at least
      // one is required.
      if (schemeIds.Count <= 0) {
        _logger.Error($"'SchemeIds' list must have at least one element in it.");
        return false;
      }

      foreach (string element in schemeIds) {
        
        if (!ValidateNullEmptyWhitespaceAndMaxLength(
            paramName: "schemeId", 
            parameter: element, 
            length:_globalPolicy.ManifestSchemeIdMaxLength))
          return false;

        // Scheme ID needs to be compliant as per URI Scheme (RFC3986)
        if (!Uri.CheckSchemeName(element)) {
          _logger.Error($"Scheme ID '{element}' is not valid. It must be compliance to valid URI scheme as per RFC3986)");
          return false;
        }
      }

      return true;
    }

    private void ThrowCtmFieldsValidationException(Exception ex) {
      throw new CtmValidationException("Error in validating other components of CTM", ex);
    }
  }
}
