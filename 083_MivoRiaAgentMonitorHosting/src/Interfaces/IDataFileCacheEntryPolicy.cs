using System.Collections.Generic;

using MivoRia.Agent.Domain.ValueTypes.General;
using MivoRia.Agent.Foundation.Policy.Attributes;

namespace MivoRia.Agent.Monitor.Hosting.Interfaces
{
   /// <summary>
   /// System-level policy settings for the data cache entry.
   /// These are used to create an absolute file name for writing the data buffer
   /// when cache entry status is external.
   /// These can be configured by general Harmony policy settings configuration mechanism.
   /// </summary>
   [PolicyDescription("System-level policy settings for the data cache entry. These are used to create an absolute file name for writing the data buffer when cache entry status is external. These can be configured by general Harmony policy settings configuration mechanism.")]
   public interface IDataFileCacheEntryPolicy
   {
      /// <summary>
      /// User data cache directory where the filestore is created.
      /// </summary>
      string CacheFileDirectory
         {
         get;
         }

      /// <summary>
      /// The file extension used with the external identifier to create an absolute path name to the data outside of the cache file.
      /// </summary>
      string CacheFileExtension
         {
         get;
         }

      /// <summary>
      /// A byte sequence that used along with other information in the external identifier.
      /// </summary>
      IReadOnlyList<byte> IdBytesSignature
         {
         // Becomes the leading part of external identifiers created from id bytes.
         get;
         }

      /// <summary>
      /// Threshold (MAXINT = 2147483647 Bytes) for the total size of the decoded data block at which determination is made to write output buffer to disk as opposed to being sent as part XML document.
      /// </summary>
      Bytes InMemoryThresholdSize
         {
         // Data larger than this size is written to a file rather than kept in the document; at
         // most int.MaxValue bytes.
         get;
         }

      /// <summary>
      /// Length of auto-generated identifier cannot exceed this limit since it is used in construction of external filename.
      ///
      /// Note that final Windows/UNIX file name restrictions is the sum of various properties that control (such as length of cache file path, the length of file extension, and other) which are defined in the policy group.
      /// </summary>
      int MaximumBaseFileNameLength
         {
         // Caps the generated identifier, because that identifier becomes the base file name.
         get;
         }

      /// <summary>
      /// Maximum size of the file path (which includes path to the cache directory) which is used in conjunction with the upper bounded by the Microsoft-derived file path and file name limits of 259 and 32767 for Windows, and 255 and 4096 for UNIX.
      /// If the len(FilePath) + len(BaseFileName) + len(Extension) is less than the smaller of the two limits, it is safe to create a file with the given name.
      /// In the case where len(FilePath) + len(BaseFileName) + len(Extension) is greater than smaller limit of the two, re-factoring the path, file name, or extension is required.
      /// Given the available space of 258 on Windows, and considering an extension of up to 8 characters the file-store path to the data can be safely limited in length to 128.
      /// </summary>
      int MaximumFilePathLength
         {
         // For example, a 128-character path plus an 8-character extension leaves 122 characters
         // for the base file name within Windows' 258 available.
         get;
         }

      /// <summary>
      /// Maximum length of "identifier" string consisting of:
      /// 1. file-store prefix (format_version; port, country);
      /// 2. globally unique identifier;
      /// 3. periods separators
      /// </summary>
      byte MaximumPrefixLength
         {
         // A byte, so the limit can be at most 255 characters.
         get;
         }
      }
}
