// Stand-in for WMI (the System.Management package), which Linux lacks. It serves only the
// Win32_Process class, from this machine's live process table, and only the calls that src/ makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{

   /// <summary>
   /// Options of a connection; the locale is kept but not used.
   /// </summary>
   public class ConnectionOptions
   {
      public string? Locale { get; set; }
   }

   /// <summary>
   /// A WMI namespace on this machine; only root\cimv2 is served.
   /// </summary>
   public class ManagementScope
   {
      private readonly string m_Path;

      public ManagementScope(string path, ConnectionOptions options) {
         m_Path = path;
      }

      /// <summary>
      /// The local machine needs no connection, so only the namespace is checked.
      /// </summary>
      public void Connect() {
         if (!string.Equals(m_Path, @"root\cimv2", StringComparison.OrdinalIgnoreCase))
            throw new InvalidOperationException("Invalid namespace: " + m_Path);
      }
   }

   /// <summary>
   /// The text of a WQL query.
   /// </summary>
   public class ObjectQuery
   {
      public string QueryString { get; set; } = "";
   }

   /// <summary>
   /// One WMI object: its selected properties by name.
   /// </summary>
   public class ManagementObject
   {
      private readonly Dictionary<string, object?> m_Properties;

      internal ManagementObject(Dictionary<string, object?> properties) {
         m_Properties = properties;
      }

      public object? this[string propertyName] => m_Properties[propertyName];
   }

   /// <summary>
   /// The objects that a query gave.
   /// </summary>
   public class ManagementObjectCollection : IEnumerable
   {
      private readonly List<ManagementObject> m_Objects;

      internal ManagementObjectCollection(List<ManagementObject> objects) {
         m_Objects = objects;
      }

      public IEnumerator GetEnumerator() => m_Objects.GetEnumerator();
   }

   /// <summary>
   /// Runs a query in a scope.
   /// </summary>
   public class ManagementObjectSearcher : IDisposable
   {
      private static readonly Regex m_Select = new Regex(@"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)(?:\s+WHERE\s+(.*?))?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
      private static readonly Regex m_Condition = new Regex(@"^\s*(\w+)\s*=\s*(?:'([^']*)'|""([^""]*)""|([^\s'""]+))\s*$");
      private static readonly string[] m_ProcessProperties = { "Name", "ProcessId" };
      private bool m_Disposed;

      public ManagementObjectSearcher(ManagementScope scope, ObjectQuery query) {
         Query = query;
      }

      public ObjectQuery Query { get; set; }

      /// <summary>
      /// Reads the query text now and answers it from the live process table.
      /// </summary>
      public ManagementObjectCollection Get() {
         ObjectDisposedException.ThrowIf(m_Disposed, this);
         var select = m_Select.Match(Query.QueryString);
         if (!select.Success || !select.Groups[2].Value.Equals("Win32_Process", StringComparison.OrdinalIgnoreCase))
            throw new NotSupportedException("Only SELECT ... FROM Win32_Process is served: " + Query.QueryString);

         var selected = select.Groups[1].Value.Trim() == "*"
            ? m_ProcessProperties
            : select.Groups[1].Value.Split(',').Select(p => Known(p.Trim())).ToArray();

         string? conditionProperty = null, conditionValue = null;
         if (select.Groups[3].Success) {
            var condition = m_Condition.Match(select.Groups[3].Value);
            if (!condition.Success)
               throw new NotSupportedException("Only <property> = <value> is served as a condition: " + select.Groups[3].Value);
            conditionProperty = Known(condition.Groups[1].Value);
            conditionValue = condition.Groups[2].Value + condition.Groups[3].Value + condition.Groups[4].Value;
         }

         var objects = new List<ManagementObject>();
         foreach (var process in Process.GetProcesses()) {
            using (process) {
               Dictionary<string, object?> all;
               try {
                  all = new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase) {
                     ["Name"] = process.ProcessName,
                     ["ProcessId"] = (uint)process.Id,
                  };
               } catch (InvalidOperationException) {
                  // The process ended while the table was read.
                  continue;
               }
               if (conditionProperty != null && !string.Equals(all[conditionProperty]!.ToString(), conditionValue, StringComparison.OrdinalIgnoreCase))
                  continue;
               objects.Add(new ManagementObject(selected.ToDictionary(p => p, p => all[p], StringComparer.OrdinalIgnoreCase)));
            }
         }
         return new ManagementObjectCollection(objects);
      }

      public void Dispose() {
         m_Disposed = true;
      }

      /// <summary>
      /// The served property of that name, as WMI spells it.
      /// </summary>
      private static string Known(string property) {
         return m_ProcessProperties.FirstOrDefault(p => p.Equals(property, StringComparison.OrdinalIgnoreCase))
            ?? throw new NotSupportedException("Win32_Process has no served property " + property);
      }
   }
}
