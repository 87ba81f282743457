/*
 * Checks a CTM manifest file against an expected checksum before the manifest is used. Both
 * arguments must be non-blank and the file must exist through the injected file system. The MD5
 * checksum from the security helper must then equal the given value, ignoring case. A mismatch, a
 * missing file or a disposed object each ends in a CtmValidationException. CtmManifestReader calls
 * Validate with the checksum it read from the separate checksum file.
 */
using System;
using System.IO;
using System.IO.Abstractions;

using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Helpers;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Exceptions;

namespace MivoRia.Agent.Monitor.Plugins.GeneralCliTestMonitor.Internal {

  /// <inheritdoc />
  /// <remarks>
  /// Default implementation of <see cref="ICtmManifestFileValidator"/>.
  /// </remarks>
  internal class CtmManifestFileValidator : ICtmManifestFileValidator {

    /// <summary>
    /// The existence check goes through this abstraction, so a substitute file system can be
    /// injected.
    /// </summary>
    private readonly IFileSystem _fileSystem;
    private readonly ILog _logger;
    private readonly ISecurityHelper _securityHelper;

    /// <summary>
    /// Initializes an instance of
    /// <see cref="CtmManifestFileValidator" /> class
    /// </summary>
    public CtmManifestFileValidator(ILoggerServices loggerServices, ISecurityHelper securityHelper, IFileSystem fileSystem) { 
      ILog temp;
      // The logger is requested for the runtime type, and a null loggerServices or a null logger
      // both fail as ArgumentNullException on loggerServices.
      if((temp = loggerServices?.GetLogger(this.GetType())) == null)
          throw new ArgumentNullException(nameof(loggerServices));
      _logger = temp;
      _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
      _securityHelper = securityHelper ?? throw new ArgumentNullException(nameof(securityHelper));
    }

    /// <inheritdoc />
    /// <param name="manifestFile">Manifest File.</param>
    /// <param name="checksum">Checksum Value.</param>
    /// <exception cref="CtmValidationException">Thrown if input parameters are invalid,
    /// Manifest file deserialization failed, Manifest file checksum difference,
    /// When Mivoria General CLI base monitor name is not valid..</exception>
    public void Validate(string manifestFile, string checksum) {
      GeneralValidationHelper.VerifyArgument(manifestFile, nameof(manifestFile),
          GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

      GeneralValidationHelper.VerifyArgument(checksum, nameof(checksum),
          GeneralValidationHelper.StringCheck.NotNullAndNotEmptyAndNotWhitespace);

      try {
        // Checked before hashing so that a missing file raises FileNotFoundException, which the
        // handler below wraps as a CtmValidationException.
        if(!_fileSystem.File.Exists(manifestFile)){
          throw new FileNotFoundException(
              $"Manifest file not found at: {manifestFile}");
        }
        string calculatedChecksum = _securityHelper.CalculateMd5Checksum(manifestFile);

        // Case is ignored so the same digits in upper or lower case match, for example a provided
        // "9E10" equals a calculated "9e10".
        if(!string.Equals(checksum, calculatedChecksum,
              StringComparison.InvariantCultureIgnoreCase)) {

          // No handler below catches this type, so it reaches the caller unwrapped.
          throw new CtmValidationException(
              $"Calculated checksum({calculatedChecksum}) is not " +
              $"equal to the provided checksum ({checksum}) for manifest file '{manifestFile}'");
        }
      } catch (FileNotFoundException fnfEx){
          ThrowCtmManifestValidationException(fnfEx);
      } catch (ObjectDisposedException odEx) {
          ThrowCtmManifestValidationException(odEx);
      }
    }

    /// <summary>
    /// Always throws, and the original cause is kept as the inner exception.
    /// </summary>
    private void ThrowCtmManifestValidationException(Exception ex) {
       
      throw new CtmValidationException(
          $"Error in validating CTM's Manifest File", ex);
    }
  }
}
