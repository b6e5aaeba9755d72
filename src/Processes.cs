using System;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace GalvoNex.DotNetExtensions
{
  /// <summary>
  /// Extensions to process functions and attributes.
  /// </summary>
  public static class Processes
  {

    /// <summary>
    /// Gets the indext process name for a PID. 
    /// IndexedProcessName can be used by the performance counter, normal NetProcessName cannot.
    /// This ensures unique indexed process names.
    /// MSDN-knowledge: http://msdn2.microsoft.com/en-us/library/aa394382.aspx
    /// </summary>
    /// <param name="pid">The PID.</param>
    /// <returns>The indexed process name. For example "Service host#6"</returns>
    private static string FindIndexedProcessName(int pid) {

      // This throws ArgumentException if the PID is no longer running.
      var processName = Process.GetProcessById(pid).ProcessName;
      var processesByName = Process.GetProcessesByName(processName);

      // Performance counter instances of processes sharing a name are numbered by index, e.g. for
      // three processes: "name", "name#1", "name#2".
      for (int i = 0; i < processesByName.Length; i++) {
        var fixedProcessName = i == 0 ? processName : processName + "#" + i;
        using var performanceCounter = new PerformanceCounter("Process", "ID Process", fixedProcessName);
        // Between the name lookup and this read, processes may start or end and shift the indexes.
        if ((int)performanceCounter.NextValue() == pid) {
          return fixedProcessName;
        }
      }

      // No instance matches, so the name of another process is not given back.
      throw new ArgumentException(Translator.T("No performance counter instance has the PID {0}", pid));
    }

    /// <summary>
    /// Finds the PID from indexed process name.
    /// </summary>
    /// <param name="indexedProcessName">The indexed process name.</param>
    /// <returns>The PID.</returns>
    private static Process FindPidFromIndexedProcessName(string indexedProcessName) {
      using var parentId = new PerformanceCounter("Process", "Creating Process ID", indexedProcessName);
      // If the parent has already exited or its PID was reused, this throws or returns an
      // unrelated process.
      return Process.GetProcessById((int)parentId.NextValue());
    }

    /// <summary>
    /// Ge a process's parent Process. (Sometimes this might be expensive.)
    /// </summary>
    /// <param name="process">The process.</param>
    /// <returns>The parent process.</returns>
    /// <example>var parentProcess = Process.GetCurrentProcess().Parent();</example>
    public static Process Parent(this Process process) {
      return FindPidFromIndexedProcessName(FindIndexedProcessName(process.Id));
    }

    /// <summary>
    ///  Immediately checks if a process has exited.
    ///  Microsoft's HasExited returns the state at the most recent time it was called.
    /// </summary>
    /// <returns>True if the process has exited.</returns>
    public static bool HasExitedNow(this Process process) {
      try {
        // HasExited is checked before Refresh to skip the refresh once an exit has been seen.
        if (process.HasExited) return true;
        process.Refresh();
        return process.HasExited;
      } catch (ArgumentException) {
        // An ArgumentException here is taken to mean the process is gone.
        return true;
      } catch (InvalidOperationException ex) {
        if (ex.HResult == -2146233079) {
          // ex.Message tells: Cannot process request because the process (22272) has exited.
          return true;
        }
        throw;
      } catch (System.ComponentModel.Win32Exception ex) {
        // Access denied means the process is there but can't be opened, so it counts as running;
        // ErrorCode is the same for every Win32 error, so the native code is checked.
        if (ex.NativeErrorCode == 5) return false;
        throw;
      }
    }

    /// <summary>
    /// Starts a process via Process.Start and closes it.
    /// </summary>
    /// <param name="pathName">Command to start.</param>
    /// <param name="arguments">Command parameters.</param>
    /// <example>StartAndClose("notepad.exe", ""). After this the notepad is still running. </example>
    public static void StartAndClose(string pathName, string arguments) {
      // Disposing releases only the handle; the started program keeps running.
      using (Process.Start(pathName, arguments)) { }
    }


    /// <summary>
    /// Call a program. Return the standard output string.
    /// </summary>
    /// <param name="pathName">The program.</param>
    /// <param name="arguments">The arguments.</param>
    /// <param name="standardOutput">What was sent to standard output.</param>
    /// <param name="standardError">What was sent to standard error.</param>
    /// <returns>The exit code.</returns>
    public static int Call(string pathName, string arguments, out string standardOutput, out string standardError) {

      standardOutput = "";
      standardError = "";
      try {
        var startInfo = new ProcessStartInfo {
          FileName = pathName,
          Arguments = arguments,
          UseShellExecute = false,
          RedirectStandardOutput = true,
          RedirectStandardError = true, // true makes it compatible to WinSCP
          StandardOutputEncoding = Encoding.UTF8,
          StandardErrorEncoding = Encoding.UTF8,
          CreateNoWindow = true,
        };

        Process? process = null;
        try {
          process = new Process();
          process.StartInfo = startInfo;
          process.EnableRaisingEvents = true;
          process.Start();
          // Both streams are redirected, and ReadToEnd blocks until end of stream, so stderr is
          // read alongside stdout; a child filling the stderr buffer would otherwise deadlock.
          do {
            var error = process.StandardError.ReadToEndAsync();
            standardOutput += process.StandardOutput.ReadToEnd();
            standardError += error.Result;
          } while (!process.HasExitedNow());
          // ExitCode is valid only after HasExitedNow returns true.
          return process.ExitCode;
        } finally {
          if (process != null) process.Close();
        }

      } catch (Exception ex) {
        // Any failure, including a missing program, is wrapped so callers see one exception type
        // naming the program.
        var message = Translator.T(@"Call of ""{0}"" failed", pathName);
        throw new InvalidOperationException(message, ex);
      }
    }



    /// <summary>
    /// Like Process.WaitForInputIdle, but without exceptions.
    /// </summary>
    public static void WaitForInputIdleSafe(this Process process) {
      try {
        // Throws for processes without a graphical interface or that have exited; all such errors
        // are ignored.
        process.WaitForInputIdle();
      } catch (InvalidOperationException) {
      } catch (System.ComponentModel.Win32Exception) {
      } catch {
      }
    }

    /// <summary>
    /// Task Kill all processes with the given name.
    /// </summary>
    /// <param name="processName">The filename of the .exe program.</param>
    public static void KillAllInstances(string processName) {
      // taskkill /IM matches the image name, so the extension is added when missing.
      if (!processName.EndsWith(".exe", StringComparison.CurrentCultureIgnoreCase)) processName += ".exe";
      // /T also ends the child processes, and /F forces termination.
      var startInfo = new ProcessStartInfo("taskkill", "/F /T /IM " + processName.QuoteDos()) { WindowStyle = ProcessWindowStyle.Hidden };
      // Waits by polling every 100 ms; taskkill's exit code is not examined.
      var process = Process.Start(startInfo);
      while (!process.HasExitedNow()) Thread.Sleep(100);
      process.Close();
    }



  }
}
