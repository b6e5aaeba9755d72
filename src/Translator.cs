using System;

namespace GalvoNex.DotNetExtensions
{

   /// <summary>
   /// Translates texts shown to the user.
   /// </summary>
   public static class Translator
   {

      /// <summary>
      /// Translates a text and formats it with its arguments.
      /// The project holds no translations, so the text is only formatted.
      /// </summary>
      public static string T(string text, params object?[] args) {
         return string.Format(text, args);
      }

   }
}
