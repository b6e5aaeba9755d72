// Stand-in for Windows performance counters (the System.Diagnostics.PerformanceCounter package),
// which Linux lacks. It serves only the "Process" category's "ID Process" and "Creating Process ID"
// counters, read from this machine's live process table and /proc/<pid>/stat.
using System;
using System.IO;
using System.Linq;

namespace System.Diagnostics
{

   /// <summary>
   /// One counter of one instance of a category.
   /// </summary>
   public class PerformanceCounter : IDisposable
   {
      private readonly string m_CategoryName;
      private readonly string m_CounterName;
      private readonly string m_InstanceName;

      public PerformanceCounter(string categoryName, string counterName, string instanceName) {
         m_CategoryName = categoryName;
         m_CounterName = counterName;
         m_InstanceName = instanceName;
      }

      /// <summary>
      /// Nothing is held between reads.
      /// </summary>
      public void Dispose() {
      }

      /// <summary>
      /// Reads the counter now.
      /// </summary>
      public float NextValue() {
         if (!m_CategoryName.Equals("Process", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Category does not exist: " + m_CategoryName);
         var isId = m_CounterName.Equals("ID Process", StringComparison.OrdinalIgnoreCase);
         if (!isId && !m_CounterName.Equals("Creating Process ID", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Counter is not part of the category: " + m_CounterName);

         var pid = FindInstance() ?? throw new InvalidOperationException("Instance does not exist in the category: " + m_InstanceName);
         if (isId) return pid;
         // The parent id is the second field after the command name, which is in parentheses and
         // may itself hold blanks or parentheses.
         var stat = File.ReadAllText("/proc/" + pid + "/stat");
         return int.Parse(stat.Substring(stat.LastIndexOf(')') + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries)[1]);
      }

      /// <summary>
      /// The id of the instance, named as Windows names it: "name" for the first process of that
      /// name by id, then "name#1", "name#2", and so on.
      /// </summary>
      private int? FindInstance() {
         var name = m_InstanceName;
         var index = 0;
         var mark = name.LastIndexOf('#');
         if (mark >= 0 && int.TryParse(name.Substring(mark + 1), out index))
            name = name.Substring(0, mark);
         var ids = Process.GetProcessesByName(name).Select(p => p.Id).Order().ToList();
         return index >= 0 && index < ids.Count ? ids[index] : null;
      }
   }
}
