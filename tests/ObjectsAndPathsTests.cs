/*
 * Checks ToNonNullString and the Paths helpers with Windows-style and Unix-style paths.
 */
using Xunit;

namespace GalvoNex.DotNetExtensions.Tests
{

   public class ObjectsAndPathsTests
   {

      /// <summary>
      /// ToString is overridden to return null, which gives ToNonNullString its empty-string case.
      /// </summary>
      private class NullText
      {
         public override string? ToString() => null;
      }

      [Fact]
      public void ToNonNullStringGivesTheTextOrEmpty() {
         Assert.Equal("42", 42.ToNonNullString());
         Assert.Equal("", new NullText().ToNonNullString());
      }

      [Fact]
      public void PathsTakeTheLongMarkOffOnlyAtTheStart() {
         Assert.Equal(@"C:\dir\file.txt", Paths.C(@"\\?\C:\dir\file.txt"));
         Assert.Equal(@"C:\dir\\?\file.txt", Paths.C(@"C:\dir\\?\file.txt"));
         Assert.Equal("/tmp/a.txt", Paths.L("/tmp/a.txt"));
      }

      [Fact]
      public void GetDirectoryGivesTheDirectory() {
         Assert.Equal("/tmp/dir", Paths.GetDirectory("/tmp/dir/a.txt"));
         // With the long mark in front, the expected directory is the same as without it.
         Assert.Equal("/tmp/dir", Paths.GetDirectory(Paths.LongMark + "/tmp/dir/a.txt"));
         // For the root "/" the expected directory is the empty string, not null.
         Assert.Equal("", Paths.GetDirectory("/"));
      }
   }
}
