/*
 * Runs Win32_Process queries through ManagementObjectCollections.GetMoc filtered by this process's
 * own id and checks the Name and ProcessId that come back, before and after CloseManagementScope
 * and against a blank condition.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using Xunit;

namespace GalvoNex.DotNetExtensions.Tests
{

   public class ManagementObjectCollectionsTests
   {

      private static ManagementObject[] Get(string? condition) {
         return ManagementObjectCollections.GetMoc("Win32_Process", condition, "Name, ProcessId").Cast<ManagementObject>().ToArray();
      }

      [Fact]
      public void GetMocFindsThisProcessAgainAfterClose() {
         var condition = "ProcessId = " + Environment.ProcessId;
         var found = Assert.Single(Get(condition));
         Assert.Equal(Process.GetCurrentProcess().ProcessName, found["Name"]);
         ManagementObjectCollections.CloseManagementScope();
         // ProcessId comes back as a boxed uint, so the expected id is cast; a boxed int would not
         // compare equal.
         Assert.Equal((uint)Environment.ProcessId, Assert.Single(Get(condition))["ProcessId"]);
      }

      [Fact]
      public void GetMocWithABlankConditionSelectsEveryProcess() {
         Assert.Single(Get("ProcessId = " + Environment.ProcessId));
         // The filtered query gives one object, so more than one here means a whitespace-only
         // condition filters nothing.
         Assert.True(Get("   ").Length > 1);
      }
   }
}
