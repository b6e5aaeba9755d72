using System;

namespace GalvoNex.DotNetExtensions
{

   /// <summary>
   /// Extensions for "object".
   /// </summary>
   public static class Objects
   {

      /// <summary>
      /// (Object).ToNonNullString
      /// Converts the specified object to its string representation.
      /// Returns an empty string instead of null.
      /// </summary>
      public static string ToNonNullString(this object obj) {
         // Convert.ToString gives an empty string for null, so the fallback covers only a null
         // returned by the object's own ToString.
         return Convert.ToString(obj) ?? "";
      }

   }
}
