using System;
using System.IO;

namespace GalvoNex.DotNetExtensions
{
   /// <summary>
   /// Extensions, avoids limitations of the Windows 260 character maximum length.
   /// </summary>
   public static class Paths
   {

      public const string LongMark = @"\\?\";

      /// <summary>
      /// Makes a LongPath from a normal DOS path.
      /// </summary>
      public static string? L(string? pathName, bool evenIfShort = true) {
         // The path is returned unchanged whatever evenIfShort is, so no long-path prefix is ever
         // added.
         return pathName; // long path no longer supported in .NET framwork
      }

      /// <summary>
      /// Casts a LongPath into a normal DOS path.
      /// </summary>
      public static string? C(string? pathName) {
         if (pathName == null) return null;
         // Only a leading prefix is removed; a path without it is returned as it is.
         return Strings.RemoveStart(pathName, LongMark, StringComparison.CurrentCulture);
      }

      /// <summary>
      /// Gets the directory portion of a DOS pathname.
      /// </summary>
      public static string GetDirectory(string pathName) {
         // Path.GetDirectoryName returns null for a root path, which has no directory portion.
         return C(Path.GetDirectoryName(L(pathName)))?.Trim() ?? "";
      }
   }
}
