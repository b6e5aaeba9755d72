using System;

namespace GalvoNex.DotNetExtensions
{

   /// <summary>
   /// Extensions for "string".
   /// </summary>
   public static class Strings
   {

      /// <summary>
      /// True if the string holds any text that is not white space.
      /// </summary>
      public static bool IsVisible(string? text) {
         return !string.IsNullOrWhiteSpace(text);
      }

      /// <summary>
      /// Removes a leading start from a string; a string without it is returned as it is.
      /// </summary>
      public static string RemoveStart(string text, string start, StringComparison comparison) {
         return text.StartsWith(start, comparison) ? text.Substring(start.Length) : text;
      }

      /// <summary>
      /// Puts the string in double quotes for a DOS command line.
      /// </summary>
      public static string QuoteDos(this string text) {
         return "\"" + text + "\"";
      }

   }
}
