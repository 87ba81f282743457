/*
 * Builds names for an on-disk merge sort: numbered chunk files padded to six digits (prefix "run",
 * index 7 gives "run_000007.dat"), a matching wildcard when no index is given, a ".positions"
 * companion, and a "sort" subdirectory.
 */
using System;
using System.Globalization;
using System.IO;

namespace MivoRia.Common.Core.IO
{
   public static class MergeFileSort
   {
      private const string PositionsSuffix = ".positions";
      private const string SortDirectory = "sort";
      public static string GetMergeFileName(string namePrefix, int? index = null)
      {
         return index != null ? String.Format(CultureInfo.InvariantCulture, "{0}_{1:d6}{2}", namePrefix, index, ".dat") : String.Format(CultureInfo.InvariantCulture, "{0}_??????{1}", namePrefix, ".dat");
      }

      public static string GetPositionsFile(string file)
      {
         return file + PositionsSuffix;
      }

      public static string GetSortDirectory(string dir)
      {
         return dir != null ? Path.Combine(dir, SortDirectory) : SortDirectory;
      }
   }
}
