/*
 * Runs Processes and the Process extensions against real Linux programs: sleep for timing, parent
 * and kill checks, and sh for exit codes and output streams. Tests that find processes by name run
 * a private copy of /bin/sleep, so that other sleep processes on the machine are neither counted
 * nor ended.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace GalvoNex.DotNetExtensions.Tests
{

   public class ProcessesTests
   {

      /// <summary>
      /// Copies sleep under a unique name, so that a test finds and ends only its own processes.
      /// </summary>
      private static string UniqueSleep() {
         // "slp" plus the first 10 hex digits of a Guid gives a 13-character name.
         var path = Path.Combine(Path.GetTempPath(), "slp" + Guid.NewGuid().ToString("N").Substring(0, 10));
         File.Copy("/bin/sleep", path);
         return path;
      }

      [Fact]
      public void HasExitedNowSeesTheEndAtOnce() {
         var process = Process.Start("sleep", "0.3");
         Assert.False(process.HasExitedNow());
         // Waiting 1000 ms leaves 700 ms of margin over the 0.3 s sleep.
         Thread.Sleep(1000);
         Assert.True(process.HasExitedNow());
         process.Close();
         Assert.True(process.HasExitedNow());
      }

      [Fact]
      public void StartAndCloseLeavesTheProgramRunning() {
         var path = UniqueSleep();
         Processes.StartAndClose(path, "30");
         // A started program keeps running after its file is deleted on Linux, so the temporary
         // copy can be removed at once.
         File.Delete(path);
         var started = Process.GetProcessesByName(Path.GetFileName(path));
         Assert.Single(started);
         Assert.False(started[0].HasExitedNow());
         started[0].Kill();
      }

      [Fact]
      public void WaitForInputIdleSafeIgnoresAConsoleChild() {
         using var process = Process.Start("sleep", "0.2");
         // The test has no assertion: it passes if the call throws nothing for a child without a
         // window.
         process.WaitForInputIdleSafe();
      }

      [Fact]
      public async Task CallGivesExitCodeAndBothStreamsOfAQuickProgram() {
         // Whether the program has ended before the first check is a race, so it is run often.
         for (var i = 0; i < 1000; i++) {
            // The arguments travel as one string that sh receives as -c and a script; echo adds a
            // newline, hence Trim.
            Assert.Equal(3, Processes.Call("sh", @"-c ""echo out; echo err >&2; exit 3""", out var output, out var error));
            Assert.Equal("out", output.Trim());
            Assert.Equal("err", error.Trim());
         }
         // Much on standard error before standard output closes must not block the call.
         var call = Task.Run(() => {
            // 200000 bytes on standard error is more than a pipe buffer holds, so the call only
            // ends if standard error is read while standard output is still open.
            Processes.Call("sh", @"-c ""head -c 200000 /dev/zero >&2; echo out""", out var output, out var error);
            return output.Trim() + error.Length;
         });
         // If the call hangs, the 10 s delay wins and the assertion fails instead of the test
         // hanging.
         Assert.Same(call, await Task.WhenAny(call, Task.Delay(10000)));
         // "out" plus the 200000 characters read from standard error gives "out200000".
         Assert.Equal("out200000", await call);
      }

      [Fact]
      public void CallOfAMissingProgramNamesIt() {
         var ex = Assert.Throws<InvalidOperationException>(() => Processes.Call("no-such-program-x", "", out _, out _));
         Assert.Contains("no-such-program-x", ex.Message);
      }

      [Fact]
      public void ParentOfAChildIsThisProcess() {
         using var child = Process.Start("sleep", "5");
         // The child is killed so that the 5 s sleep does not outlive the test.
         Assert.Equal(Environment.ProcessId, child.Parent().Id);
         child.Kill();
      }

      [Fact]
      public void KillAllInstancesEndsEveryProcessOfTheName() {
         var path = UniqueSleep();
         var name = Path.GetFileName(path);
         using var first = Process.Start(path, "30");
         using var second = Process.Start(path, "30");
         File.Delete(path);
         Processes.KillAllInstances(name);
         // Both waits are bounded to 5000 ms, so a process that KillAllInstances missed fails the
         // test instead of hanging it.
         Assert.True(first.WaitForExit(5000));
         Assert.True(second.WaitForExit(5000));
         Assert.Empty(Process.GetProcessesByName(name));
      }
   }
}
