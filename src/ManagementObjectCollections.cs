using System.Management;

namespace GalvoNex.DotNetExtensions
{

   /// <summary>
   /// WMI ManagementObjectCollections.
   /// The ManagementObjectCollection class has no Queries, 
   /// So this static class does the Queries...
   /// </summary>
   public static class ManagementObjectCollections
   {

      /// <summary>
      /// The scope, queries and searcher are shared statics, so concurrent calls would overwrite
      /// each other's query string.
      /// </summary>
      private static ManagementScope? m_ManagementScope;
      private static ObjectQuery? m_ObjectQuery;
      private static ObjectQuery? m_DummyQuery;
      private static ManagementObjectSearcher? m_ManagementObjectSearcher;

      /// <summary>
      /// Gets a collection of WMI objects.
      /// Example: GetMoc("Win32_Service")
      /// </summary>
      public static ManagementObjectCollection GetMoc(string wmiClass, string? condition = null, string? propertyList = null) {

         // The scope is connected only once and reused until CloseManagementScope clears it.
         if (m_ManagementScope == null) {
            var options = new ConnectionOptions {
               Locale = "MS_409"
            };

            m_ManagementScope = new ManagementScope(@"root\cimv2", options);
            m_ManagementScope.Connect();
         }

         // Without a property list every property is selected.
         var properties = propertyList ?? "*";
         // The class name, property list and condition go into the WQL text unescaped, so callers
         // must pass well-formed fragments.
         var query = @"SELECT " + properties + @" FROM " + wmiClass;
         if (Strings.IsVisible(condition))
            query += @" WHERE " + condition;

         // Both queries are created together, so a non-null m_ObjectQuery implies m_DummyQuery is
         // set too.
         if (m_ObjectQuery == null) {
            m_ObjectQuery = new ObjectQuery();
            m_DummyQuery = new ObjectQuery();
         }
         // The one query object is reused; only its text changes from call to call.
         m_ObjectQuery.QueryString = query;

         if (m_ManagementObjectSearcher == null) { 
            m_ManagementObjectSearcher = new ManagementObjectSearcher(m_ManagementScope, m_ObjectQuery);
         } else {
            // setting a dummy-query to avoid a memory leak
            m_ManagementObjectSearcher.Query = m_DummyQuery;
            // Assigning a different query first makes the searcher take up the updated query
            // object again.
            m_ManagementObjectSearcher.Query = m_ObjectQuery;
         }
         return m_ManagementObjectSearcher.Get();
      }

      /// <summary>
      /// Closes the ManagementScope.
      /// </summary>
      public static void CloseManagementScope() {
         // Only the searcher is disposed; the scope and queries are dropped, and the next GetMoc
         // reconnects.
         if (m_ManagementObjectSearcher != null) {
            m_ManagementObjectSearcher.Dispose();
            m_ManagementObjectSearcher = null;
         }
         m_ObjectQuery = null;
         m_DummyQuery = null;
         m_ManagementScope = null;
      }

      /// <summary>
      /// Gets the first non-null value of a property, or an empty string.
      /// </summary>
      private static string GetValue(ManagementObjectCollection moc, string property, string? propertyThatMustContainTrue = null) {
         // An empty collection, or no object that qualifies, gives an empty string.
         var result = "";
         foreach (ManagementObject managementObject in moc) {
            // The filter property must hold the boolean true; a string "True" or null does not
            // match.
            if (propertyThatMustContainTrue == null || object.Equals(managementObject[propertyThatMustContainTrue], true)) {
               var value = managementObject[property];
               if (value != null) {
                  result = value.ToString()!.Trim();
                  break;
               }
            }
         }
         return result;
      }
   }
}
